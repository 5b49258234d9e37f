/*
 * Stored table owning TabelaValor rows, which point back through TabelaValor.TabelaId.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace JalleTro.Library.Entities
{
    public class Tabela
    {
        [Key]
        public int TabelaId { get; set; }
        public string Nome { get; set; }
        public string NomeReferencia { get; set; }

        public virtual List<TabelaValor> Valores { get; set; }

        /// <summary>
        /// Valores starts empty, so rows can be added to a new Tabela without a null check.
        /// </summary>
        public Tabela()
        {
            this.Valores = new List<TabelaValor>();
        }
    }
}
