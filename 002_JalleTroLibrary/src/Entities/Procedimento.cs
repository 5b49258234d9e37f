/*
 * Stored Procedimento belonging to one Internacao via InternacaoId, owning a list of Diretriz rows
 * that point back through Diretriz.ProcedimentoId.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace JalleTro.Library.Entities
{
    public class Procedimento
    {
        [Key]
        public int ProcedimentoId { get; set; }
        public long RemoteId { get; set; }
        public string CodigoTabela { get; set; }
        public long CodigoProcedimento { get; set; }
        public string Descricao { get; set; }
        public int QuantidadeAutorizada { get; set; }
        public bool Excluido { get; set; }

        public virtual Internacao Internacao { get; set; }
        public int InternacaoId { get; set; }
        public virtual List<Diretriz> Diretrizes { get; set; }

        /// <summary>
        /// Diretrizes starts empty, so children can be added before saving.
        /// </summary>
        public Procedimento()
        {
            this.Diretrizes = new List<Diretriz>();
        }
    }
}
