// Stand-in for the Xamarin Support libraries (v4 fragments, pager, drawer and content; v7 AppCompat, RecyclerView and CardView; Design).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidStub;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    /// <summary>
    /// Imitates the support library's fragments, pager, drawer, AppCompat dialogs and RecyclerView
    /// on top of the stubbed views. Fragments step through a numbered lifecycle driven by their
    /// manager, transactions and pager population run later on the main looper, and lists bind
    /// every row on each layout pass.
    /// </summary>
    public class Fragment : Java.Lang.Object
    {
        private FragmentManager _children;
        private bool _hasOptionsMenu;

        /// <summary>
        /// 0 detached, 1 created, 2 view created, 3 started, 4 resumed.
        /// </summary>
        internal int State { get; private set; }

        internal FragmentManager Manager { get; set; }

        internal ViewGroup Container { get; set; }

        public FragmentActivity Activity => Manager?.Activity;

        public Context Context => Activity;

        public Bundle Arguments { get; set; }

        public View View { get; private set; }

        internal string Tag { get; set; }

        internal int Id { get; set; }

        internal bool IsAdded => Manager != null && State > 0;

        public bool HasOptionsMenu
        {
            get => _hasOptionsMenu;
            set
            {
                _hasOptionsMenu = value;
                Activity?.InvalidateOptionsMenu();
            }
        }

        public FragmentManager ChildFragmentManager => _children ??= new FragmentManager(null, this);

        public LayoutInflater LayoutInflater => LayoutInflater.From(Activity);

        internal IEnumerable<Fragment> Children => _children?.Added ?? Enumerable.Empty<Fragment>();

        public virtual void OnAttach(Context context)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnResume()
        {
        }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Runtime.GeneratedEnum] Permission[] grantResults)
        {
        }

        /// <summary>
        /// The device grants the permissions and answers on the UI loop.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) =>
            Looper.Main.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(x => Permission.Granted).ToArray()));

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        public void StartActivityForResult(Intent intent, int requestCode) => Device.Current.StartActivity(intent, Activity, this, requestCode);

        internal virtual void CreateView()
        {
            // OnCreateView always gets null saved state here, unlike Android, which passes the
            // saved bundle when a fragment is recreated.
            View = OnCreateView(LayoutInflater, Container, null);
            if (View != null)
                Container?.AddView(View);
        }

        internal virtual void Started()
        {
        }

        internal virtual void DestroyView()
        {
            if (View != null)
                Container?.RemoveView(View);
            View = null;
        }

        /// <summary>
        /// Only OnAttach, OnCreateView and OnResume reach the app here, whereas Android also calls
        /// OnCreate, OnStart, OnPause, OnStop, OnDestroyView, OnDestroy and OnDetach as a fragment
        /// moves up and down its lifecycle.
        /// </summary>
        internal void MoveTo(int target)
        {
            while (State < target)
            {
                switch (State)
                {
                    case 0:
                        OnAttach(Activity);
                        break;
                    case 1:
                        CreateView();
                        break;
                    case 2:
                        Started();
                        break;
                    default:
                        OnResume();
                        break;
                }
                State++;
                _children?.Dispatch(State);
            }
            while (State > target)
            {
                _children?.Dispatch(State - 1);
                if (State == 2)
                    DestroyView();
                if (State == 1)
                    _children = null;
                State--;
            }
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly FragmentActivity _activity;
        private readonly Fragment _parent;

        internal FragmentManager(FragmentActivity activity, Fragment parent)
        {
            _activity = activity;
            _parent = parent;
        }

        internal List<Fragment> Added { get; } = new List<Fragment>();

        internal FragmentActivity Activity => _activity ?? _parent.Activity;

        private int State => _parent?.State ?? _activity.State;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        internal Fragment FindFragmentByTag(string tag) => Added.LastOrDefault(x => x.Tag == tag);

        internal ViewGroup Container(int id)
        {
            var view = _parent != null ? _parent.View?.FindViewById(id) : _activity.FindViewById(id);
            return view as ViewGroup ?? throw new InvalidOperationException($"No view found for id {ResourceFiles.Name(id) ?? id.ToString()} for fragment");
        }

        internal void Add(Fragment fragment, ViewGroup container, int id, string tag)
        {
            fragment.Manager = this;
            fragment.Container = container;
            fragment.Id = id;
            fragment.Tag = tag ?? fragment.Tag;
            Added.Add(fragment);
            fragment.MoveTo(State);
            Activity.InvalidateOptionsMenu();
        }

        internal void Remove(Fragment fragment)
        {
            if (!Added.Contains(fragment))
                return;
            fragment.MoveTo(0);
            Added.Remove(fragment);
            fragment.Manager = null;
            Activity.InvalidateOptionsMenu();
        }

        internal void Dispatch(int state)
        {
            foreach (var fragment in Added.ToList())
                fragment.MoveTo(state);
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        public const int TransitFragmentFade = 4099;

        private readonly FragmentManager _manager;
        private readonly List<Action> _operations = new List<Action>();

        internal FragmentTransaction(FragmentManager manager)
        {
            _manager = manager;
        }

        public FragmentTransaction Add(Fragment fragment, string tag) => Operation(() => _manager.Add(fragment, null, 0, tag));

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Operation(() =>
        {
            foreach (var old in _manager.Added.Where(x => x.Id == containerViewId && x != fragment).ToList())
                _manager.Remove(old);
            if (!_manager.Added.Contains(fragment))
                _manager.Add(fragment, _manager.Container(containerViewId), containerViewId, null);
        });

        /// <summary>
        /// The transit is ignored, so nothing is animated, unlike Android, which animates the
        /// fragments the transaction adds and removes.
        /// </summary>
        public FragmentTransaction SetTransition(int transit) => this;

        /// <summary>
        /// Runs on the UI loop after the current work, as Android does.
        /// </summary>
        public int Commit()
        {
            Looper.Main.Post(() => _operations.ForEach(x => x()));
            // Always gives 0, where Android gives a back stack entry id only after AddToBackStack
            // and a negative number otherwise.
            return 0;
        }

        private FragmentTransaction Operation(Action operation)
        {
            _operations.Add(operation);
            return this;
        }
    }

    public class FragmentActivity : Activity
    {
        private FragmentManager _fragments;

        public FragmentManager SupportFragmentManager => _fragments ??= new FragmentManager(this, null);

        internal override void Dispatch(int state) => _fragments?.Dispatch(state);

        internal override void CreateFragmentMenus(IMenu menu)
        {
            foreach (var fragment in MenuFragments())
                fragment.OnCreateOptionsMenu(menu, MenuInflater);
        }

        internal override bool FragmentItemSelected(IMenuItem item) => MenuFragments().Any(x => x.OnOptionsItemSelected(item));

        private IEnumerable<Fragment> MenuFragments()
        {
            var all = new List<Fragment>();
            void Walk(IEnumerable<Fragment> fragments)
            {
                foreach (var fragment in fragments.Where(x => x.State >= 2).ToList())
                {
                    if (fragment.HasOptionsMenu)
                        all.Add(fragment);
                    Walk(fragment.Children);
                }
            }
            Walk(_fragments?.Added ?? new List<Fragment>());
            return all;
        }
    }

    public class DialogFragment : Fragment
    {
        internal Dialog Dialog { get; private set; }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        public void Show(FragmentManager manager, string tag) => manager.BeginTransaction().Add(this, tag).Commit();

        internal override void CreateView()
        {
            Dialog = OnCreateDialog(null);
            Dialog.Dismissed = () => Looper.Main.Post(() => Manager?.Remove(this));
            base.CreateView();
            if (View != null)
                Dialog.SetContentView(View);
        }

        internal override void Started() => Dialog.Show();

        internal override void DestroyView()
        {
            Dialog.Dismissed = null;
            Dialog.Dismiss();
            base.DestroyView();
        }
    }

    public abstract class FragmentPagerAdapter : V4.View.PagerAdapter
    {
        private readonly FragmentManager _manager;

        protected FragmentPagerAdapter(FragmentManager fm)
        {
            _manager = fm;
        }

        public abstract Fragment GetItem(int position);

        /// <summary>
        /// Adds every page's fragment to the pager through the fragment manager, reusing those already there.
        /// </summary>
        internal override void Populate(V4.View.ViewPager pager)
        {
            pager.Pages.Clear();
            // Creates and adds the fragment for every page at once, where Android's adapter
            // creates only the current page and its neighbours within the pager's offscreen limit.
            for (var i = 0; i < Count; i++)
            {
                var tag = $"android:switcher:{pager.Id}:{i}";
                var fragment = _manager.FindFragmentByTag(tag) ?? GetItem(i);
                if (fragment.Manager == null)
                    _manager.Add(fragment, pager, pager.Id, tag);
                pager.Pages.Add(fragment);
            }
        }
    }
}

namespace Android.Support.V4.View
{
    using View = Android.Views.View;

    public abstract class PagerAdapter : Java.Lang.Object
    {
        internal ViewPager Pager { get; set; }

        public abstract int Count { get; }

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;

        public void NotifyDataSetChanged() => Pager?.Refresh();

        internal virtual void Populate(ViewPager pager)
        {
        }
    }

    public class ViewPager : ViewGroup
    {
        private PagerAdapter _adapter;
        private int _current;

        public ViewPager(Context context) : base(context)
        {
        }

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal List<V4.App.Fragment> Pages { get; } = new List<V4.App.Fragment>();

        internal Design.Widget.TabLayout Tabs { get; set; }

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                if (value != null)
                    value.Pager = this;
                Refresh();
            }
        }

        public int CurrentItem
        {
            get => _current;
            set => _current = Math.Max(0, Math.Min(value, (_adapter?.Count ?? 1) - 1));
        }

        internal void Refresh()
        {
            Tabs?.Build();
            Looper.Main.Post(() => _adapter?.Populate(this));
        }

        internal override bool Shows(View child) => _current < Pages.Count && Pages[_current].View == child;
    }
}

namespace Android.Support.V4.Widget
{
    using View = Android.Views.View;

    /// <summary>
    /// The first child is the content; the others are drawers, on screen only while open (the
    /// device opens it to choose an item).
    /// </summary>
    public class DrawerLayout : ViewGroup
    {
        private readonly List<IDrawerListener> _listeners = new List<IDrawerListener>();
        private bool _open;

        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal bool IsOpen => _open;

        public void AddDrawerListener(IDrawerListener listener) => _listeners.Add(listener);

        internal void OpenDrawer()
        {
            if (_open)
                return;
            _open = true;
            _listeners.ToList().ForEach(x => x.OnDrawerOpened(GetChildAt(1)));
        }

        public void CloseDrawers()
        {
            if (!_open)
                return;
            _open = false;
            _listeners.ToList().ForEach(x => x.OnDrawerClosed(GetChildAt(1)));
        }

        internal override bool Shows(View child) => _open || child == GetChildAt(0);

        public interface IDrawerListener
        {
            void OnDrawerClosed(View drawerView);

            void OnDrawerOpened(View drawerView);
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => ResourceFiles.Color(id);
    }

    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// Builds the URI from the authority and the bare file name with no check, while Android's
        /// FileProvider maps the file through the path roots declared for the provider and throws
        /// when the file lies outside them.
        /// </summary>
        public static Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            new Net.Uri($"content://{authority}/{System.IO.Path.GetFileName(file.Path)}");
    }
}

namespace Android.Support.V7.App
{
    using Android.Support.V4.App;
    using Android.Support.V4.Widget;
    using Android.Support.V7.Widget;

    public class AppCompatActivity : FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Toolbar toolbar) => SupportActionBar = new ActionBar(toolbar);
    }

    public class ActionBar : Java.Lang.Object
    {
        private readonly Toolbar _toolbar;

        internal ActionBar(Toolbar toolbar)
        {
            _toolbar = toolbar;
        }

        internal string Title => _toolbar?.Title;

    }

    public class AlertDialog : Dialog
    {
        internal AlertDialog(Context context) : base(context)
        {
        }

        public Button GetButton(int whichButton) => Buttons.TryGetValue(whichButton, out var button) ? button : null;

        public class Builder : Java.Lang.Object
        {
            private readonly Context _context;
            private readonly List<(DialogButtonType Which, string Text, EventHandler<DialogClickEventArgs> Handler)> _buttons = new List<(DialogButtonType, string, EventHandler<DialogClickEventArgs>)>();
            private string _title;
            private string _message;
            private Android.Views.View _view;
            private bool _cancelable = true;
            private IDialogInterfaceOnCancelListener _onCancel;
            private IDialogInterfaceOnDismissListener _onDismiss;

            public Builder(Context context)
            {
                _context = context;
            }

            public Builder SetTitle(int titleId) => SetTitle(ResourceFiles.String(titleId));

            public Builder SetTitle(string title)
            {
                _title = title;
                return this;
            }

            public Builder SetMessage(int messageId) => SetMessage(ResourceFiles.String(messageId));

            public Builder SetMessage(string message)
            {
                _message = message;
                return this;
            }

            public Builder SetView(Android.Views.View view)
            {
                _view = view;
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                _cancelable = cancelable;
                return this;
            }

            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Positive, ResourceFiles.String(textId), handler);

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Positive, text, handler);

            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Negative, ResourceFiles.String(textId), handler);

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Negative, text, handler);

            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Neutral, ResourceFiles.String(textId), handler);

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(DialogButtonType.Neutral, text, handler);

            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener onCancelListener)
            {
                _onCancel = onCancelListener;
                return this;
            }

            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener onDismissListener)
            {
                _onDismiss = onDismissListener;
                return this;
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(_context) { Title = _title };
                dialog.SetCancelable(_cancelable);
                dialog.SetOnCancelListener(_onCancel);
                dialog.SetOnDismissListener(_onDismiss);
                if (_message != null)
                    dialog.Root.AddView(new TextView(_context) { Text = _message });
                if (_view != null)
                    dialog.SetContentView(_view);
                foreach (var (which, text, handler) in _buttons)
                    dialog.AddButton((int)which, text, () => handler?.Invoke(dialog, new DialogClickEventArgs((int)which)));
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }

            private Builder SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                _buttons.RemoveAll(x => x.Which == which);
                _buttons.Add((which, text, handler));
                return this;
            }
        }
    }

    public class ActionBarDrawerToggle : Java.Lang.Object, DrawerLayout.IDrawerListener
    {
        /// <summary>
        /// Every argument is ignored, and SyncState and both drawer callbacks do nothing, unlike
        /// Android, where the toggle shows the drawer indicator on the toolbar and opens or closes
        /// the drawer when it is tapped.
        /// </summary>
        public ActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
        }

        public virtual void OnDrawerClosed(Android.Views.View drawerView)
        {
        }

        public virtual void OnDrawerOpened(Android.Views.View drawerView)
        {
        }

        public void SyncState()
        {
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Title = ResourceFiles.Text((attrs as AttributeSet)?["title"]);
        }

        internal string Title { get; }
    }

    public class SearchView : Android.Widget.SearchView
    {
        public SearchView(Context context) : base(context)
        {
        }

        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// Ignores the searchable info, which Android uses to set up the hint, suggestions and
        /// voice search.
        /// </summary>
        public void SetSearchableInfo(SearchableInfo searchable)
        {
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Vertical = 1;

        /// <summary>
        /// The context and reverseLayout are ignored and only the orientation is kept, whereas
        /// Android's reverseLayout lays the items out from the end.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Orientation = orientation;
        }

        public int Orientation { get; }
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public DividerItemDecoration(Context context, int orientation)
        {
        }
    }

    /// <summary>
    /// Creates and binds a holder for every item on each layout pass, so every row is on screen.
    /// </summary>
    public class RecyclerView : ViewGroup
    {
        private readonly List<ViewHolder> _holders = new List<ViewHolder>();
        private Adapter _adapter;

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SetAdapter(Adapter adapter)
        {
            if (_adapter != null)
                _adapter.Owner = null;
            _adapter = adapter;
            if (adapter != null)
                adapter.Owner = this;
            _holders.Clear();
            RemoveAllViews();
            RequestLayoutPass();
        }

        /// <summary>
        /// The layout manager and decorations are dropped and SmoothScrollToPosition does nothing,
        /// while Android uses them to position, decorate and scroll the rows.
        /// </summary>
        public void SetLayoutManager(LayoutManager layout)
        {
        }

        public void AddItemDecoration(ItemDecoration decor)
        {
        }

        public void SmoothScrollToPosition(int position)
        {
        }

        internal override void Layout()
        {
            var count = _adapter?.ItemCount ?? 0;
            while (_holders.Count > count)
            {
                RemoveView(_holders[_holders.Count - 1].ItemView);
                _holders.RemoveAt(_holders.Count - 1);
            }
            for (var i = 0; i < count; i++)
            {
                var type = _adapter.GetItemViewType(i);
                if (i == _holders.Count || _holders[i].ItemViewType != type)
                {
                    var holder = _adapter.OnCreateViewHolder(this, type);
                    holder.ItemViewType = type;
                    if (i < _holders.Count)
                    {
                        RemoveView(_holders[i].ItemView);
                        _holders[i] = holder;
                    }
                    else
                    {
                        _holders.Add(holder);
                    }
                    AddView(holder.ItemView, i);
                }
                _holders[i].AdapterPosition = i;
                _adapter.OnBindViewHolder(_holders[i], i);
            }
            base.Layout();
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal RecyclerView Owner { get; set; }

            public abstract int ItemCount { get; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual int GetItemViewType(int position) => 0;

            public void NotifyDataSetChanged() => Owner?.RequestLayoutPass();

            /// <summary>
            /// Rebinds every row, where Android rebinds only the item at the given position.
            /// </summary>
            public void NotifyItemChanged(int position) => Owner?.RequestLayoutPass();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(Android.Views.View itemView)
            {
                ItemView = itemView;
            }

            public Android.Views.View ItemView { get; }

            public int AdapterPosition { get; internal set; } = -1;

            internal int ItemViewType { get; set; }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
        }
    }
}

namespace Android.Support.Design.Widget
{
    using Android.Support.V4.View;

    public class TabLayout : FrameLayout
    {
        private readonly List<string> _tabs = new List<string>();
        private ViewPager _pager;

        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal IReadOnlyList<string> Tabs => _tabs;

        public void SetupWithViewPager(ViewPager viewPager)
        {
            _pager = viewPager;
            viewPager.Tabs = this;
            Build();
        }

        internal void Build()
        {
            _tabs.Clear();
            var adapter = _pager?.Adapter;
            for (var i = 0; i < (adapter?.Count ?? 0); i++)
                _tabs.Add(adapter.GetPageTitleFormatted(i)?.ToString());
        }

        internal void Select(int position) => _pager.CurrentItem = position;

        internal int Selected => _pager?.CurrentItem ?? -1;
    }

    public class NavigationView : FrameLayout
    {
        public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var menu = (attrs as AttributeSet)?["menu"];
            if (menu != null)
                InflateMenu(ResourceFiles.Ref(menu));
        }

        internal Menu Menu { get; } = new Menu();

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, Menu);

        public void SetCheckedItem(int id) => Menu.Items.ForEach(x => x.IsChecked = x.ItemId == id);

        internal void Select(IMenuItem item) => NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(true, item));

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem)
            {
                Handled = handled;
                MenuItem = menuItem;
            }

            public bool Handled { get; set; }

            public IMenuItem MenuItem { get; }
        }
    }

    public class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthLong = 0;

        private readonly string _text;
        private string _action;

        private Snackbar(string text)
        {
            _text = text;
        }

        /// <summary>
        /// Needs a view to hang from, as on Android.
        /// </summary>
        public static Snackbar Make(Android.Views.View view, string text, int duration)
        {
            if (view == null)
                throw new ArgumentException("No suitable parent found from the given view. Please provide a valid view.");
            // The duration is ignored, and Show reports the text once through the device instead
            // of showing a bar.
            return new Snackbar(text);
        }

        public Snackbar SetAction(int resId, Action<Android.Views.View> listener) => SetAction(ResourceFiles.String(resId), listener);

        public Snackbar SetAction(string text, Action<Android.Views.View> listener)
        {
            // The listener is dropped, so the action's text is only reported and nothing ever runs
            // it, unlike Android, where tapping the action calls the listener.
            _action = text;
            return this;
        }

        public void Show() => Device.Current.Message("Snackbar: " + _text + (_action != null ? $" [{_action}]" : ""));
    }
}
