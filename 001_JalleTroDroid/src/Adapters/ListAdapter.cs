/*
 * Shows a caller-owned List in an Android list view: each row is inflated from one layout, filled
 * by the GetItemView callback, and may carry a delete button that removes its own row. Add and
 * RemoveAt change the very list passed to the constructor, refresh the view and raise ListChanged
 * with that same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;

namespace JalleTro.Droid.Adapters
{
    public class ListAdapter<TList> : BaseAdapter<TList>
    {
        public event EventHandler<List<TList>> ListChanged;

        /// <summary>
        /// The default does nothing, so rows show only the bare layout until a caller sets this.
        /// </summary>
        public Action<View, TList> GetItemView { get; set; } = (a, e) => { };

        private Activity _context = null;
        private int _layoutId = -1;
        private List<TList> _list = null;

        public ListAdapter(Activity context, int layoutId, List<TList> list)
        {
            _context = context;
            _layoutId = layoutId;
            _list = list;
        }

        public override TList this[int position] => _list[position];

        public override int Count => _list.Count;

        /// <summary>
        /// The id is the row index, so ids shift after a removal.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var model = _list[position];
            var view = convertView ?? _context.LayoutInflater.Inflate(_layoutId, null);
            var button = view.FindViewById<ImageButton>(Resource.Id.buttonDelete);

            if (button != null)
            {
                // The tag is rewritten on every bind, but the handler is attached only when the
                // row is first inflated. A row built for position 0 and later reused for position
                // 3 gets tag 3, so its one handler removes index 3, and reused rows never gain
                // extra handlers.
                button.SetTag(Resource.Id.buttonDelete, position);
                if (convertView == null)
                {
                    button.Click += (sender, e) =>
                    {
                        var i = (int)((sender as ImageButton).GetTag(Resource.Id.buttonDelete));
                        RemoveAt(i);
                    };
                }
            }

            GetItemView(view, model);
            return view;
        }

        public void Add(TList item)
        {
            _list.Add(item);
            NotifyDataSetChanged();
            ListChanged?.Invoke(this, _list);
        }

        public void RemoveAt(int index)
        {
            _list.RemoveAt(index);
            NotifyDataSetChanged();
            ListChanged?.Invoke(this, _list);
        }

        public bool ContainsInList(Func<TList, bool> filter)
        {
            return _list.Any(filter);
        }
    }
}
