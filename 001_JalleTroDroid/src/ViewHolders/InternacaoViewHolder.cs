/*
 * Binds a hospital admission to a list row, showing patient name, card number, provider, admission
 * date, guide number and Senha; the six views are found once in the constructor and refilled on
 * every LoadItems.
 */
using Android.Views;
using Android.Widget;
using JalleTro.Library.Entities;

namespace JalleTro.Droid.ViewHolders
{
    public class InternacaoViewHolder : BaseViewHolder<Internacao>
    {
        public TextView TextNome { get; private set; }
        public TextView TextCarteira { get; private set; }
        public TextView TextPrestador { get; private set; }
        public TextView TextDataInternacao { get; private set; }
        public TextView TextGuia { get; private set; }
        public TextView TextSenha { get; private set; }

        public InternacaoViewHolder(View itemView) : base(itemView)
        {
            TextNome = itemView.FindViewById<TextView>(Resource.Id.text_nome);
            TextCarteira = itemView.FindViewById<TextView>(Resource.Id.text_carteira);
            TextPrestador = itemView.FindViewById<TextView>(Resource.Id.text_prestador);
            TextDataInternacao = itemView.FindViewById<TextView>(Resource.Id.text_data_internacao);
            TextGuia = itemView.FindViewById<TextView>(Resource.Id.text_guia);
            TextSenha = itemView.FindViewById<TextView>(Resource.Id.text_senha);
        }

        public override void LoadItems(Internacao item)
        {
            // Beneficiario and Prestador are dereferenced directly, so both related entities must
            // be loaded before the row is bound.
            TextNome.Text = item.Beneficiario.Nome;
            TextCarteira.Text = item.Beneficiario.NumeroCarteira;
            TextPrestador.Text = item.Prestador.RazaoSocial;
            // Only the date part is shown, in the current culture's short format.
            TextDataInternacao.Text = item.DataInternacao.ToShortDateString();
            TextGuia.Text = item.NumeroGuia;
            TextSenha.Text = item.Senha;
        }
    }
}
