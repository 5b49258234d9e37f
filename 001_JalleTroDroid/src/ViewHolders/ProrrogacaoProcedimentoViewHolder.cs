/*
 * Binds a procedure on a stay extension to a list row, showing description, procedure code and
 * authorized quantity, and swaps the row background to mark it as selected.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Widget;
using JalleTro.Library.Entities;

namespace JalleTro.Droid.ViewHolders
{
    public class ProrrogacaoProcedimentoViewHolder : BaseViewHolder<ProcedimentoProrrogacao>
    {
        private Drawable _drawableSelectableBackground;

        public TextView TextDescription { get; private set; }
        public TextView TextCodigo { get; private set; }
        public TextView TextAutorizado { get; private set; }
    
        public ProrrogacaoProcedimentoViewHolder(Android.Views.View itemView) : base(itemView)
        {
            TextDescription = itemView.FindViewById<TextView>(Resource.Id.text_descricao);
            TextCodigo = itemView.FindViewById<TextView>(Resource.Id.text_codigo);
            TextAutorizado = itemView.FindViewById<TextView>(Resource.Id.text_autorizado);

            // The layout's own background is saved so an unchecked row gets it back.
            _drawableSelectableBackground = itemView.Background;
        }
        
        public override void LoadItems(ProcedimentoProrrogacao item)
        {
            TextDescription.Text = item.Descricao;
            // Code and quantity are not strings and are converted with ToString.
            TextCodigo.Text = item.CodigoProcedimento.ToString();
            TextAutorizado.Text = item.QuantidadeAutorizada.ToString();
        }
        
        public override void SetChecked(bool check)
        {
            Drawable drawable = _drawableSelectableBackground;
            if (check)
            {
                // Checked rows get a flat highlight_bg color; the root view must be a
                // RelativeLayout for the cast below to succeed.
                drawable = new ColorDrawable(new Color(ContextCompat.GetColor(ItemView.Context, Resource.Color.highlight_bg)));
            }

            (ItemView as RelativeLayout).Background = drawable;
        }
    }
}
