/*
 * Binds a stay-extension request to a list row with card number, provider name, request date and
 * guide number, with views looked up once in the constructor.
 */
using Android.Widget;
using JalleTro.Library.Entities;

namespace JalleTro.Droid.ViewHolders
{
    public class InternacaoProrrogacaoViewHolder : BaseViewHolder<InternacaoProrrogacao>
    {
        public TextView TextCarteira { get; private set; }
        public TextView TextPrestador { get; private set; }
        public TextView TextDataInternacao { get; private set; }
        public TextView TextGuia { get; private set; }

        public InternacaoProrrogacaoViewHolder(Android.Views.View itemView) : base(itemView)
        {
            TextCarteira = itemView.FindViewById<TextView>(Resource.Id.text_carteira);
            TextPrestador = itemView.FindViewById<TextView>(Resource.Id.text_prestador);
            TextDataInternacao = itemView.FindViewById<TextView>(Resource.Id.text_data_internacao);
            TextGuia = itemView.FindViewById<TextView>(Resource.Id.text_guia);
        }

        public override void LoadItems(InternacaoProrrogacao item)
        {
            // The card number comes through the extension's Internacao and its Beneficiario, and
            // the provider through Prestador; all must be loaded or binding throws a
            // NullReferenceException.
            TextCarteira.Text = item.Internacao.Beneficiario.NumeroCarteira;
            TextPrestador.Text = item.Prestador.RazaoSocial;
            TextDataInternacao.Text = item.DataSolicitacao.ToShortDateString();
            TextGuia.Text = item.NumeroGuia;
        }
    }
}
