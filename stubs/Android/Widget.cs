// Stand-in for Mono.Android's Android.Widget: text, buttons, layouts, adapters, lists, spinners, search and toasts, keeping state and raising events without drawing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using AndroidStub;

namespace Android.Widget
{
    public class TextView : View
    {
        private string _text = "";

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs is AttributeSet a)
            {
                _text = ResourceFiles.Text(a["text"]) ?? "";
                Hint = ResourceFiles.Text(a["hint"]);
                if (a["inputType"]?.Contains("Password") == true)
                    TransformationMethod = PasswordTransformationMethod.Instance;
            }
        }

        /// <summary>
        /// Setting the text raises TextChanged, as Android's setText does.
        /// </summary>
        public string Text
        {
            get => _text;
            set
            {
                _text = value ?? "";
                TextChanged?.Invoke(this, new TextChangedEventArgs(_text));
            }
        }

        internal string Hint { get; }

        public string Error { get; set; }

        public ITransformationMethod TransformationMethod { get; set; }

        public ColorStateList TextColors { get; private set; } = new ColorStateList();

        public event EventHandler<TextChangedEventArgs> TextChanged;

        /// <summary>
        /// The given color is ignored and TextColors becomes an empty ColorStateList, unlike
        /// Android, where this sets a ColorStateList holding that one color.
        /// </summary>
        public void SetTextColor(Color color) => TextColors = new ColorStateList();

        public void SetTextColor(ColorStateList colors) => TextColors = colors;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal override bool DefaultFocusable => true;

        /// <summary>
        /// Only the range check is done and no cursor position is kept, unlike Android's EditText,
        /// which moves the cursor to the index.
        /// </summary>
        public void SetSelection(int index)
        {
            if (index < 0 || index > Text.Length)
                throw new IndexOutOfRangeException($"setSelection({index}) out of bounds");
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class CompoundButton : Button
    {
        private bool _checked;

        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _checked = (attrs as AttributeSet)?.Bool("checked", false) ?? false;
        }

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>
        /// A tap toggles the box, then runs the click handlers.
        /// </summary>
        internal override bool PerformClick()
        {
            Checked = !Checked;
            base.PerformClick();
            return true;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Max = int.TryParse((attrs as AttributeSet)?["max"], out var max) ? max : 100;
        }

        public int Progress { get; set; }

        /// <summary>
        /// Max is read-only here and comes only from the layout's max attribute, unlike Android,
        /// where a ProgressBar's maximum can also be set in code.
        /// </summary>
        internal int Max { get; } = 100;
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context)
        {
        }

        public DateTime DateTime { get; set; } = DateTime.Today;
    }

    public interface IAdapter
    {
        int Count { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        internal event Action Changed;

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position) => Wrap(this[position]);

        internal static Java.Lang.Object Wrap(object item) => item as Java.Lang.Object ?? (item == null ? null : new Runtime.JavaObject(item));
    }

    public class ArrayAdapter : BaseAdapter
    {
        private readonly Context _context;
        private readonly int _resource;

        public ArrayAdapter(Context context, int resource, IList objects)
        {
            _context = context;
            _resource = resource;
            Items = objects;
        }

        internal IList Items { get; }

        public override int Count => Items.Count;

        public override Java.Lang.Object GetItem(int position) => BaseAdapter<object>.Wrap(Items[position]);

        public override long GetItemId(int position) => position;

        /// <summary>
        /// The body is empty, so the drop-down layout is ignored, unlike Android, which uses this
        /// resource to create a spinner's drop-down rows.
        /// </summary>
        public void SetDropDownViewResource(int resource)
        {
        }

        /// <summary>
        /// The row shows the item's ToString in its text view.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(_context).Inflate(_resource, parent, false);
            var text = view as TextView ?? view.FindViewById<TextView>(Resource.Id.Text1);
            text.Text = Items[position]?.ToString();
            return view;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, objects as IList ?? objects.ToList())
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, objects)
        {
        }

        public new T GetItem(int position) => (T)Items[position];
    }

    public abstract class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;

        private int _selected = InvalidPosition;
        private int _reported = InvalidPosition;

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal abstract IAdapter RawAdapter { get; }

        public int Count => RawAdapter?.Count ?? 0;

        public int SelectedItemPosition => _selected;

        public Java.Lang.Object SelectedItem => _selected >= 0 && _selected < Count ? RawAdapter.GetItem(_selected) : null;

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        /// <summary>
        /// Selects a row; the next layout pass reports a change through ItemSelected, as Android does.
        /// </summary>
        public void SetSelection(int position)
        {
            _selected = position;
            RequestLayoutPass();
        }

        internal void PerformItemClick(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(this, GetChildAt(position), position, position));

        /// <summary>
        /// A new adapter selects its first row at once and reports it on the next layout pass.
        /// </summary>
        protected void AdapterChanged(BaseAdapter previous, IAdapter current)
        {
            if (previous != null)
                previous.Changed -= RequestLayoutPass;
            if (current is BaseAdapter adapter)
                adapter.Changed += RequestLayoutPass;
            _selected = Count > 0 ? 0 : InvalidPosition;
            _reported = InvalidPosition;
            RequestLayoutPass();
        }

        /// <summary>
        /// Rebuilds the rows from the adapter, handing each old row back as convertView; a spinner
        /// shows its selected row only.
        /// </summary>
        internal override void Layout()
        {
            var spinner = this is Spinner;
            if (spinner)
            {
                if (_selected >= Count || (_selected == InvalidPosition && Count > 0))
                    _selected = Count > 0 ? 0 : InvalidPosition;
            }
            var rows = !spinner ? Enumerable.Range(0, Count).ToArray() : _selected >= 0 ? new[] { _selected } : new int[0];
            var old = Children.ToList();
            RemoveAllViews();
            for (var i = 0; i < rows.Length; i++)
                AddView(RawAdapter.GetView(rows[i], i < old.Count ? old[i] : null, this));
            base.Layout();
            if (spinner && _selected != _reported)
            {
                _reported = _selected;
                if (_selected >= 0)
                    ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(0), _selected, _selected));
            }
        }

        public class ItemClickEventArgs : EventArgs
        {
            /// <summary>
            /// Only the position is kept and the parent, view and id arguments are dropped, unlike
            /// Android, where the click arguments also expose the parent, the clicked view and the
            /// row id.
            /// </summary>
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Position = position;
            }

            public int Position { get; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
            {
            }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        private T _adapter;

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public virtual T Adapter
        {
            get => _adapter;
            set
            {
                var previous = _adapter as BaseAdapter;
                _adapter = value;
                AdapterChanged(previous, value);
            }
        }

        internal override IAdapter RawAdapter => _adapter;
    }

    public class ListView : AdapterView<IListAdapter>
    {
        public ListView(Context context) : base(context, null)
        {
        }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class Spinner : AdapterView<ISpinnerAdapter>
    {
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    /// <summary>
    /// A list that pops up under its anchor; the device taps its rows with "item ANCHOR N".
    /// </summary>
    public class ListPopupWindow : Java.Lang.Object
    {
        private readonly Context _context;

        public ListPopupWindow(Context context)
        {
            _context = context;
        }

        public View AnchorView { get; set; }

        public int Height { get; set; }

        public bool IsShowing { get; private set; }

        internal IListAdapter Adapter { get; private set; }

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        public void SetAdapter(IListAdapter adapter) => Adapter = adapter;

        public void Show()
        {
            if (IsShowing)
                return;
            IsShowing = true;
            Device.Current.Show(this, _context);
        }

        public void Dismiss()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            Device.Current.Hide(this);
        }

        internal void PerformItemClick(int position) => ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(null, null, position, position));
    }

    public class SearchView : LinearLayout
    {
        public SearchView(Context context) : base(context)
        {
        }

        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal override bool DefaultFocusable => true;

        internal string Query { get; private set; } = "";

        internal string QueryHint { get; private set; }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;

        /// <summary>
        /// The body is empty, so the iconified state is never set, unlike Android, which uses it to
        /// decide whether the view starts collapsed to an icon.
        /// </summary>
        public void SetIconifiedByDefault(bool iconified)
        {
        }

        public void SetQueryHint(string hint) => QueryHint = hint;

        /// <summary>
        /// Replaces the query and raises QueryTextChange.
        /// </summary>
        public void SetQuery(string query, bool submit)
        {
            // The submit flag is ignored and only QueryTextChange is raised, unlike Android, which
            // also submits the query when submit is true.
            Query = query ?? "";
            QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(false, Query));
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText)
            {
                Handled = handled;
                NewText = newText;
            }

            public bool Handled { get; set; }

            public string NewText { get; }
        }
    }

    /// <summary>
    /// Only Long is defined, unlike Android, which also has Short with value 0.
    /// </summary>
    public enum ToastLength
    {
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string _text;

        private Toast(string text)
        {
            _text = text;
        }

        /// <summary>
        /// The context and duration are ignored, unlike Android, where the duration sets how long
        /// the toast stays on screen.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        /// <summary>
        /// Nothing is drawn: the text goes to Device.Current.Message with a "Toast: " prefix,
        /// unlike Android, which displays the toast over the screen.
        /// </summary>
        public void Show() => Device.Current.Message("Toast: " + _text);
    }
}
