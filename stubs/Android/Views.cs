// Stand-in for Mono.Android's Android.Views, Android.Text, Android.Util and Android.Graphics types: views keep their state and raise their events, with no drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using AndroidStub;

namespace Android.Views
{
    /// <summary>
    /// Imitates Android views, menus and inflation. Views keep ids, tags, visibility and handlers
    /// and raise clicks without drawing, groups hold their children and search them for ids, and
    /// the inflater builds view trees from the app's layout and menu XML by finding view classes
    /// through reflection.
    /// </summary>
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum OverScrollMode
    {
        Always = 0,
        IfContentScrolls = 1,
        Never = 2
    }

    [Flags]
    public enum SoftInput
    {
        StateHidden = 2,
        AdjustResize = 16,
        AdjustPan = 32
    }

    [Flags]
    public enum WindowManagerFlags
    {
        NotTouchable = 16,
        KeepScreenOn = 128
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);

        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
    }

    public class View : Java.Lang.Object
    {
        private Dictionary<int, Java.Lang.Object> _tags;
        private bool _layoutPending;

        public View(Context context)
        {
            Context = context;
            Focusable = DefaultFocusable;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
            var a = attrs as AttributeSet;
            if (a == null)
                return;
            if (a["id"] != null)
                Id = ResourceFiles.Ref(a["id"]);
            Visibility = a["visibility"] == "gone" ? ViewStates.Gone : a["visibility"] == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            Enabled = a.Bool("enabled", true);
            Focusable = a.Bool("focusable", Focusable);
        }

        public Context Context { get; }

        public int Id { get; set; } = -1;

        public Java.Lang.Object Tag { get; set; }

        public ViewStates Visibility { get; set; }

        public bool Enabled { get; set; } = true;

        public bool Focusable { get; set; }

        internal virtual bool DefaultFocusable => false;

        internal ViewGroup ParentGroup { get; set; }

        public Drawable Background { get; set; }

        public Drawable Foreground { get; set; }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        /// <summary>
        /// Always 0, since nothing is measured, unlike Android, which gives the height from the
        /// last layout.
        /// </summary>
        public int Height => 0;

        public OverScrollMode OverScrollMode { get; set; }

        public IBinder WindowToken { get; } = new Binder();

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        /// <summary>
        /// What a click does when the app has set no Click handler of its own (dialog buttons).
        /// </summary>
        internal Action DefaultClick { get; set; }

        public Java.Lang.Object GetTag(int key) => _tags != null && _tags.TryGetValue(key, out var v) ? v : null;

        public void SetTag(int key, Java.Lang.Object tag) => (_tags ??= new Dictionary<int, Java.Lang.Object>())[key] = tag;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        /// <summary>
        /// The resource id is ignored and a blank drawable is set, where Android loads the drawable
        /// the id names.
        /// </summary>
        public void SetBackgroundResource(int resid) => Background = new Drawable();

        internal virtual bool PerformClick()
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
            else if (DefaultClick != null)
                DefaultClick();
            else
                return false;
            return true;
        }

        public bool CallOnClick() => PerformClick();

        internal bool PerformLongClick()
        {
            if (LongClick == null)
                return false;
            var e = new LongClickEventArgs(true);
            LongClick(this, e);
            return e.Handled;
        }

        public bool Post(Action action)
        {
            Looper.Main.Post(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Looper.Main.Post(action, delayMillis);
            return true;
        }

        internal void RequestFocus()
        {
            if (Context is App.Activity activity)
                activity.Focused = this;
        }

        public void ClearFocus()
        {
            if (Context is App.Activity activity && activity.Focused == this)
                activity.Focused = null;
        }

        public View FindViewById(int id) => Find(id);

        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        internal virtual View Find(int id) => Id == id && id != -1 ? this : null;

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        /// <summary>
        /// Asks for a layout pass on the UI thread, where lists create and bind their rows.
        /// </summary>
        internal void RequestLayoutPass()
        {
            if (_layoutPending)
                return;
            _layoutPending = true;
            Looper.Main.Post(() =>
            {
                _layoutPending = false;
                Layout();
            });
        }

        internal virtual void Layout()
        {
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal int ChildCount => _children.Count;

        internal IReadOnlyList<View> Children => _children;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public void AddView(View child) => AddView(child, -1);

        internal void AddView(View child, int index)
        {
            if (child.ParentGroup != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.ParentGroup = this;
            _children.Insert(index < 0 ? _children.Count : index, child);
        }

        public void RemoveView(View view)
        {
            if (_children.Remove(view))
                view.ParentGroup = null;
        }

        internal void RemoveAllViews()
        {
            foreach (var child in _children)
                child.ParentGroup = null;
            _children.Clear();
        }

        /// <summary>
        /// Whether the child is on screen when this group is (a pager shows one page).
        /// </summary>
        internal virtual bool Shows(View child) => true;

        internal override View Find(int id)
        {
            var found = base.Find(id);
            for (var i = 0; found == null && i < _children.Count; i++)
                found = _children[i].Find(id);
            return found;
        }

        internal override void Layout()
        {
            foreach (var child in _children.ToList())
                child.Layout();
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context _context;

        private LayoutInflater(Context context)
        {
            _context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Inflater.Inflate(_context, resource);
            // When the view is not attached, root is ignored here, whereas Android still uses it
            // to give the inflated view its layout parameters.
            if (root == null || !attachToRoot)
                return view;
            root.AddView(view);
            return root;
        }
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
    }

    public interface IMenuItem
    {
        int ItemId { get; }

        View ActionView { get; }

        IMenuItem SetTitle(Java.Lang.ICharSequence title);
    }

    public static class IMenuItemExtensions
    {
        public static IMenuItem SetTitle(this IMenuItem menuItem, string title) => menuItem.SetTitle(new Java.Lang.String(title));
    }

    public class MenuInflater : Java.Lang.Object
    {
        private readonly Context _context;

        public MenuInflater(Context context)
        {
            _context = context;
        }

        public void Inflate(int menuRes, IMenu menu) => Add(ResourceFiles.Xml(menuRes), (Menu)menu);

        private void Add(XElement element, Menu menu)
        {
            foreach (var e in element.Elements())
            {
                var a = new AttributeSet(e);
                if (e.Name.LocalName == "item")
                {
                    var viewClass = a["actionViewClass"];
                    menu.Items.Add(new MenuItem(ResourceFiles.Ref(a["id"]))
                    {
                        Title = ResourceFiles.Text(a["title"]),
                        IsVisible = a.Bool("visible", true),
                        IsChecked = a.Bool("checked", false),
                        ActionView = viewClass == null ? null : (View)Activator.CreateInstance(Inflater.ViewType(viewClass), _context)
                    });
                }
                Add(e, menu);
            }
        }
    }

    /// <summary>
    /// A contextual action bar started by Activity.StartActionMode.
    /// </summary>
    public class ActionMode : Java.Lang.Object
    {
        private readonly App.Activity _activity;

        internal ActionMode(App.Activity activity, ICallback callback)
        {
            _activity = activity;
            Callback = callback;
        }

        internal ICallback Callback { get; }

        public string Title { get; set; }

        internal IMenu Menu { get; } = new Menu();

        public void Finish()
        {
            if (_activity.ActionMode != this)
                return;
            _activity.ActionMode = null;
            Callback.OnDestroyActionMode(this);
        }

        public interface ICallback
        {
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);

            bool OnCreateActionMode(ActionMode mode, IMenu menu);

            void OnDestroyActionMode(ActionMode mode);

            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2
    }

    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => windowToken != null;
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text)
        {
            Text = text;
        }

        public IEnumerable<char> Text { get; }
    }
}

namespace Android.Text.Method
{
    public interface ITransformationMethod
    {
    }

    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
        string GetAttributeValue(string namespaceUri, string name);
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public static Color Red => new Color(unchecked((int)0xFFFF0000));
    }

    public class Canvas : Java.Lang.Object
    {
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        /// <summary>
        /// The color is dropped, while Android's ColorDrawable draws with it.
        /// </summary>
        public ColorDrawable(Color color)
        {
        }
    }
}

namespace AndroidStub
{
    using Android.Views;

    /// <summary>
    /// The attributes of one element of a layout or menu file, by name without namespace.
    /// </summary>
    internal sealed class AttributeSet : Java.Lang.Object, IAttributeSet
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        internal AttributeSet(XElement element)
        {
            foreach (var a in element.Attributes().Where(x => !x.IsNamespaceDeclaration))
                _values.TryAdd(a.Name.LocalName, a.Value);
        }

        internal string this[string name] => _values.TryGetValue(name, out var v) ? v : null;

        internal bool Bool(string name, bool defaultValue) => this[name] == null ? defaultValue : this[name] == "true";

        /// <summary>
        /// The namespace is ignored and the value is found by local name alone, where Android
        /// matches the namespace too.
        /// </summary>
        public string GetAttributeValue(string namespaceUri, string name) => this[name];
    }

    /// <summary>
    /// Builds views from the app's layout files, making each element's class with (Context, IAttributeSet).
    /// </summary>
    internal static class Inflater
    {
        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        internal static View Inflate(Context context, int resource)
        {
            switch (resource)
            {
                case Android.Resource.Layout.SimpleListItem1:
                case Android.Resource.Layout.SimpleSpinnerItem:
                case Android.Resource.Layout.SimpleSpinnerDropDownItem:
                    return new Android.Widget.TextView(context) { Id = Android.Resource.Id.Text1 };
            }
            return Create(context, ResourceFiles.Xml(resource));
        }

        private static View Create(Context context, XElement element)
        {
            var attrs = new AttributeSet(element);
            if (element.Name.LocalName == "include")
            {
                var included = Inflate(context, ResourceFiles.Ref(attrs["layout"]));
                if (attrs["id"] != null)
                    included.Id = ResourceFiles.Ref(attrs["id"]);
                return included;
            }
            var view = (View)Activator.CreateInstance(ViewType(element.Name.LocalName), context, attrs);
            if (view is ViewGroup group)
            {
                // Elements named requestFocus are skipped, so no view takes focus from the layout
                // as it would on Android.
                foreach (var child in element.Elements().Where(x => x.Name.LocalName != "requestFocus"))
                    group.AddView(Create(context, child));
            }
            return view;
        }

        /// <summary>
        /// The class a layout tag names: a framework widget by short name, or a full class name
        /// (support widgets, and the app's views by class or [Register] name). Unknown layouts
        /// become a FrameLayout.
        /// </summary>
        internal static Type ViewType(string tag)
        {
            lock (Types)
            {
                if (Types.TryGetValue(tag, out var type) || Types.TryGetValue("Android.Widget." + tag, out type) || Types.TryGetValue("Android.Views." + tag, out type))
                    return type;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(x => !x.IsDynamic))
                {
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (System.Reflection.ReflectionTypeLoadException e)
                    {
                        types = e.Types.Where(x => x != null).ToArray();
                    }
                    foreach (var t in types.Where(x => typeof(View).IsAssignableFrom(x) && !x.IsAbstract))
                    {
                        Types.TryAdd(t.FullName, t);
                        var register = (Android.Runtime.RegisterAttribute)Attribute.GetCustomAttribute(t, typeof(Android.Runtime.RegisterAttribute));
                        if (register != null)
                            Types.TryAdd(register.Name.Replace('/', '.'), t);
                    }
                }
                if (Types.TryGetValue(tag, out type) || Types.TryGetValue("Android.Widget." + tag, out type) || Types.TryGetValue("Android.Views." + tag, out type))
                    return type;
                // Android throws an InflateException for a tag that names no known class, but here
                // the tag is cached as FrameLayout.
                return Types[tag] = typeof(Android.Widget.FrameLayout);
            }
        }
    }

    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();

        public IMenuItem FindItem(int id) => Items.FirstOrDefault(x => x.ItemId == id);
    }

    internal sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal MenuItem(int id)
        {
            ItemId = id;
        }

        public int ItemId { get; }

        internal string Title { get; set; }

        public View ActionView { get; internal set; }

        internal bool IsVisible { get; set; } = true;

        internal bool IsChecked { get; set; }

        public IMenuItem SetTitle(Java.Lang.ICharSequence title)
        {
            Title = title?.ToString();
            return this;
        }
    }
}
