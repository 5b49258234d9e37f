/*
 * Feeds a RecyclerView from a list that an IFilter may narrow, and tracks multi-selection.
 * LoadList stores the source in OriginalList and the shown result in List. Binding, clicks and
 * selection all index into List, while Insert, Update, Clear and RemoveSelected change
 * OriginalList. Holders are built by reflection from THolder and report clicks by position, which
 * the adapter turns into the item at that position in List. Clear and RemoveSelected refilter List
 * after changing OriginalList.
 */
using Android.Support.V7.Widget;
using Android.Views;
using JalleTro.Droid.Filters;
using JalleTro.Droid.ViewHolders;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalleTro.Droid.Adapters
{
    public class RecyclerAdapter<TList, THolder> : RecyclerView.Adapter where THolder : BaseViewHolder<TList>
    {
        public delegate void ClickEventHandler(object sender, TList item, int position);

        public event ClickEventHandler ItemClick;

        public event ClickEventHandler ItemLongClick;

        public IFilter<TList> Filter { get; set; } = null;

        public List<TList> OriginalList { get; private set; } = null;

        public List<TList> List { get; private set; } = null;


        /// <summary>
        /// Zero until LoadList runs, since List starts null.
        /// </summary>
        public override int ItemCount => List?.Count ?? 0;

        public int SelectedCount => _selectedItens.Count;

        /// <summary>
        /// Holds positions in List, not items, in the order they were selected.
        /// </summary>
        private List<int> _selectedItens = new List<int>();
        private readonly int _itemResourceId = -1;

        public RecyclerAdapter(int itemResourceId)
        {
            _itemResourceId = itemResourceId;
        }

        TList this[int index] => List[index];

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = List[position];
            var holderBase = holder as BaseViewHolder<TList>;
            holderBase.LoadItems(item);
            holderBase.SetChecked(_selectedItens.Contains(position));
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(_itemResourceId, parent, false);
            // THolder needs a public constructor that takes the item View, since
            // Activator.CreateInstance passes itemView as its only argument.
            var holder = Activator.CreateInstance(typeof(THolder), itemView) as BaseViewHolder<TList>;

            holder.SetClickListener((x) => OnItemClick(x));
            holder.SetLongClickListener((x) => OnItemLongClick(x));

            return holder;
        }

        void OnItemClick(int position)
        {
            ItemClick?.Invoke(this, List[position], position);
        }

        void OnItemLongClick(int position)
        {
            ItemLongClick?.Invoke(this, List[position], position);
        }

        public void LoadList(List<TList> list)
        {
            OriginalList = list;
            // Both properties point at the same list object until ApplyFilter gives List a filter
            // result.
            List = list;
            ApplyFilter();
        }

        public void Insert(TList model)
        {
            // Inserts at the top of OriginalList; with no Filter, List is that same object, so the
            // new item shows at position 0 after the refresh.
            OriginalList.Insert(0, model);
            NotifyDataSetChanged();
        }

        public void Update(TList model, int position)
        {
            OriginalList[position] = model;
            NotifyItemChanged(position);
        }

        public void Clear()
        {
            OriginalList.Clear();
            _selectedItens.Clear();
            ApplyFilter();
        }

        public void ApplyFilter()
        {
            // With no Filter, List becomes OriginalList itself rather than a copy.
            List = Filter?.ApplyFilter(OriginalList) ?? OriginalList;
            NotifyDataSetChanged();
        }

        public IEnumerable<TList> GetSelected()
        {
            foreach (var position in _selectedItens)
                yield return this[position];
        }

        public void ChangeSelected(int position)
        {
            // Toggles the position: one already selected is removed and any other is added, so no
            // position is ever stored twice.
            if (_selectedItens.Contains(position))
                _selectedItens.Remove(position);
            else
                _selectedItens.Add(position);

            NotifyItemChanged(position);
        }

        public void ClearSelected()
        {
            _selectedItens.Clear();
            NotifyDataSetChanged();
        }

        public void RemoveSelected(Func<IEnumerable<TList>, bool> callback = null)
        {
            // Copied to a list first, so OriginalList can be changed during the loop; the callback
            // sees these items, and removal happens unless it returns false.
            var selectedList = GetSelected().ToList();
            if (callback?.Invoke(selectedList) ?? true)
            {
                // List.Remove drops the first element equal to each selected item.
                foreach (var item in selectedList)
                    OriginalList.Remove(item);

                ApplyFilter();
                ClearSelected();
            }
        }

    }
}
