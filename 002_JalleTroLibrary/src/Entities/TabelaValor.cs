/*
 * Row of a Tabela keyed locally by TabelaValorId, with RemoteId kept separately. ToString joins
 * Valor and Descricao with " - ", and a null part shows as empty.
 */
using System.ComponentModel.DataAnnotations;

namespace JalleTro.Library.Entities
{
    public class TabelaValor
    {
        [Key]
        public int TabelaValorId { get; set; }
        public long RemoteId { get; set; }
        public string Valor { get; set; }
        public string Descricao { get; set; }

        public virtual Tabela Tabela { get; set; }
        public int TabelaId { get; set; }

        public override string ToString()
        {
            return this.Valor + " - " + this.Descricao;
        }
    }
}
