/*
 * Binds a section header to a row and shows whether it is expanded by swapping the row background
 * between an open-accordion drawable and the layout's original one.
 */
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using JalleTro.Library.Layout;

namespace JalleTro.Droid.ViewHolders
{
    public class SectionViewHolder : BaseViewHolder<Section>
    {
        private readonly Drawable _drawableSelectableBackground;

        public TextView TextTitulo { get; private set; }

        public SectionViewHolder(View itemView) : base(itemView)
        {
            TextTitulo = itemView.FindViewById<TextView>(Resource.Id.text_diretriz_titulo);
            _drawableSelectableBackground = itemView.Background;
        }

        public override void LoadItems(Section item)
        {
            TextTitulo.Text = item.Title;
        }
        
        public override void SetChecked(bool check)
        {
            // Padding is saved first because setting a background can replace the view's padding
            // with the drawable's own; the finally block puts it back on both paths, including the
            // early return.
            var paddingLeft = ItemView.PaddingLeft;
            var paddingTop = ItemView.PaddingTop;
            var paddingRight = ItemView.PaddingRight;
            var paddingBottom = ItemView.PaddingBottom;

            try
            {
                if (check)
                {
                    ItemView.SetBackgroundResource(Resource.Drawable.bg_accordion_open);
                    return;
                }

                ItemView.Background = _drawableSelectableBackground;
            }
            finally
            {
                ItemView.SetPadding(paddingLeft, paddingTop, paddingRight, paddingBottom);
            }
        }
    }
}
