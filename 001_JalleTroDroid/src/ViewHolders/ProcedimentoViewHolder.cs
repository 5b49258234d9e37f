/*
 * Binds an admission procedure to a list row with description, code and authorized quantity, shows
 * a chevron when the procedure has guidelines, and highlights the row when selected.
 */
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using JalleTro.Library.Entities;

namespace JalleTro.Droid.ViewHolders
{
    public class ProcedimentoViewHolder : BaseViewHolder<Procedimento>
    {
        private Drawable _drawableSelectableBackground;

        public ImageView ImageChevron { get; private set; }
        public TextView TextDescription { get; private set; }
        public TextView TextCodigo { get; private set; }
        public TextView TextAutorizado { get; private set; }
    
        public ProcedimentoViewHolder(Android.Views.View itemView) : base(itemView)
        {
            ImageChevron = ItemView.FindViewById<ImageView>(Resource.Id.image_chevron);
            TextDescription = itemView.FindViewById<TextView>(Resource.Id.text_descricao);
            TextCodigo = itemView.FindViewById<TextView>(Resource.Id.text_codigo);
            TextAutorizado = itemView.FindViewById<TextView>(Resource.Id.text_autorizado);

            // The original background is kept so SetChecked(false) can restore it.
            _drawableSelectableBackground = itemView.Background;
        }
        
        public override void LoadItems(Procedimento item)
        {
            // Descriptions are shown as stored, while code and quantity are converted with
            // ToString.
            TextDescription.Text = item.Descricao;
            TextCodigo.Text = item.CodigoProcedimento.ToString();
            TextAutorizado.Text = item.QuantidadeAutorizada.ToString();

            // Only a procedure with at least one guideline shows the chevron; Diretrizes must not
            // be null, or Any throws.
            ImageChevron.Visibility = item.Diretrizes.Any() ? ViewStates.Visible : ViewStates.Gone;
        }
        
        public override void SetChecked(bool check)
        {
            Drawable drawable = _drawableSelectableBackground;
            if (check)
            {
                // Selection paints a solid highlight_bg color; the root of the row layout must be
                // a RelativeLayout for the cast below.
                drawable = new ColorDrawable(new Color(ContextCompat.GetColor(ItemView.Context, Resource.Color.highlight_bg)));
            }

            (ItemView as RelativeLayout).Background = drawable;
        }
    }
}
