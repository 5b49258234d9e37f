/*
 * Binds one entry of a beneficiary's request history to a list row, finding the six text views
 * once in the constructor and filling them on each LoadItems call.
 */
using Android.Widget;
using JalleTro.Library.Entities;

namespace JalleTro.Droid.ViewHolders
{
    public class HistoricoBeneficiarioViewHolder : BaseViewHolder<HistoricoBeneficiario>
    {
        public TextView TextGuia { get; private set; }
        public TextView TextGuiaPrincipal { get; private set; }
        public TextView TextSenha { get; private set; }
        public TextView TextDataSolicitacao { get; private set; }
        public TextView TextSolicitante { get; private set; }
        public TextView TextSituacao { get; private set; }
    
        public HistoricoBeneficiarioViewHolder(Android.Views.View itemView) : base(itemView)
        {
            // Lookups happen once here so LoadItems can run on every recycle without searching the
            // view tree.
            TextGuia = itemView.FindViewById<TextView>(Resource.Id.text_guia);
            TextGuiaPrincipal = itemView.FindViewById<TextView>(Resource.Id.text_guia_principal);
            TextSenha = itemView.FindViewById<TextView>(Resource.Id.text_senha);
            TextDataSolicitacao = itemView.FindViewById<TextView>(Resource.Id.text_data);
            TextSolicitante = itemView.FindViewById<TextView>(Resource.Id.text_solicitante);
            TextSituacao = itemView.FindViewById<TextView>(Resource.Id.text_situacao);
        }
        public override void LoadItems(HistoricoBeneficiario item)
        {
            // String fields are assigned as is, so a null value simply leaves the view empty.
            TextGuia.Text = item.NumeroGuia;
            TextGuiaPrincipal.Text = item.NumeroGuiaPrincipal;
            TextSenha.Text = item.Senha;
            // The request date is shown in the current culture's short date format, without the
            // time.
            TextDataSolicitacao.Text = item.DataSolicitacao.ToShortDateString();
            TextSolicitante.Text = item.Solicitante;
            TextSituacao.Text = item.Situacao;
        }
    }
}
