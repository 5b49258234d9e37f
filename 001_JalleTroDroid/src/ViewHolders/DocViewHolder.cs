/*
 * Binds an audit document to a card row, showing its date and time, its model's description and a
 * status label, and highlights the card when it is selected.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Widget;
using JalleTro.Library.Entities;
using JalleTro.Library.Enum;

namespace JalleTro.Droid.ViewHolders
{
    public class DocViewHolder : BaseViewHolder<Documento>
    {
        private readonly Drawable _drawableSelectableForeground;

        public TextView TextLegendaData { get; private set; }
        public TextView TextLegenda { get; private set; }
        public TextView TextStatus { get; private set; }

        public DocViewHolder(Android.Views.View itemView) : base(itemView)
        {
            TextLegendaData = itemView.FindViewById<TextView>(Resource.Id.text_doc_legenda_data);
            TextLegenda = itemView.FindViewById<TextView>(Resource.Id.text_doc_legenda);
            TextStatus = itemView.FindViewById<TextView>(Resource.Id.text_doc_status);
            
            // The card's original foreground is kept so unselecting can restore it.
            _drawableSelectableForeground = itemView.Foreground;
        }
        public override void LoadItems(Documento item)
        {
            TextLegendaData.Text = item.Data.ToShortDateString() + " " + item.Data.ToShortTimeString();
            TextLegenda.Text = item.Modelo.Descricao;

            // Status needs InternalStatus Finalizado or Enviado: with RemoteStatus EmAndamento it
            // reads Encaminhado, with RemoteStatus Finalizado it reads Finalizado; any other pair,
            // such as RemoteStatus Finalizado with InternalStatus EmAndamento, reads Em Andamento.
            if (item.RemoteStatus == (int)DocumentoStatus.EmAndamento && (item.InternalStatus == (int)DocumentoStatus.Finalizado || item.InternalStatus == (int)DocumentoStatus.Enviado))
                TextStatus.Text = "Encaminhado";
            else if (item.RemoteStatus == (int)DocumentoStatus.Finalizado && (item.InternalStatus == (int)DocumentoStatus.Finalizado || item.InternalStatus == (int)DocumentoStatus.Enviado))
                TextStatus.Text = "Finalizado";
            else
                TextStatus.Text = "Em Andamento";
        }
        
        public override void SetChecked(bool check)
        {
            Drawable drawable = _drawableSelectableForeground;
            if (check)
            {
                // A checked card gets a solid highlight_bg overlay; the root view must be a
                // CardView for the cast below.
                drawable = new ColorDrawable(new Color(ContextCompat.GetColor(ItemView.Context, Resource.Color.highlight_bg)));
            }

            (ItemView as CardView).Foreground = drawable;
        }
    }
}
