using System;
using Android.Support.V7.Widget;
using Android.Views;

namespace JalleTro.Droid.ViewHolders
{
    /// <summary>
    /// Base of the list holders: fills the row from one item and reports taps and long presses by
    /// the row's position in the adapter.
    /// </summary>
    public abstract class BaseViewHolder<T> : RecyclerView.ViewHolder
    {
        protected BaseViewHolder(View itemView) : base(itemView)
        {
        }

        public abstract void LoadItems(T item);

        /// <summary>
        /// Rows without a selected look keep this empty default.
        /// </summary>
        public virtual void SetChecked(bool check)
        {
        }

        public void SetClickListener(Action<int> onClick)
        {
            ItemView.Click += (sender, e) => onClick(AdapterPosition);
        }

        public void SetLongClickListener(Action<int> onLongClick)
        {
            ItemView.LongClick += (sender, e) => onLongClick(AdapterPosition);
        }
    }
}
