/*
 * Binds a guideline entity to a list row: the constructor finds the four text views once and
 * LoadItems fills them from the item on every bind.
 */
using Android.Views;
using Android.Widget;
using JalleTro.Droid.Extensions;
using JalleTro.Library.Entities;

namespace JalleTro.Droid.ViewHolders
{
    public class DiretrizViewHolder : BaseViewHolder<Diretriz>
    {
        public TextView TextCodigoUtilizacao { get; private set; }
        public TextView TextCodigoTabela { get; private set; }
        public TextView TextTitulo { get; private set; }
        public TextView TextDescription { get; private set; }

        public DiretrizViewHolder(View itemView) : base(itemView)
        {
            TextCodigoUtilizacao = itemView.FindViewById<TextView>(Resource.Id.text_codigo_utilizacao);
            TextCodigoTabela = itemView.FindViewById<TextView>(Resource.Id.text_codigo_tabela);
            // The title uses the text_diretriz_titulo id, the same one SectionViewHolder binds for
            // section headers.
            TextTitulo = itemView.FindViewById<TextView>(Resource.Id.text_diretriz_titulo);
            TextDescription = itemView.FindViewById<TextView>(Resource.Id.text_diretriz);
        }

        public override void LoadItems(Diretriz item)
        {
            // CodigoUtilizacao is not a string, so it is converted; the description goes through
            // the RemoveHtmlTags extension before display.
            TextCodigoUtilizacao.Text = item.CodigoUtilizacao.ToString();
            TextCodigoTabela.Text = item.CodigoTabela;
            TextTitulo.Text = item.Titulo;
            TextDescription.Text = item.Descricao.RemoveHtmlTags();
        }
    }
}
