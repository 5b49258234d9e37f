/*
 * Same columns as Procedimento, but owned by an InternacaoProrrogacao through
 * InternacaoProrrogacaoId and without a Diretriz list.
 */
using System.ComponentModel.DataAnnotations;

namespace JalleTro.Library.Entities
{
    public class ProcedimentoProrrogacao
    {
        [Key]
        public int ProcedimentoProrrogacaoId { get; set; }
        public long RemoteId { get; set; }
        public string CodigoTabela { get; set; }
        public long CodigoProcedimento { get; set; }
        public string Descricao { get; set; }
        public int QuantidadeAutorizada { get; set; }
        public bool Excluido { get; set; }

        public virtual InternacaoProrrogacao InternacaoProrrogacao { get; set; }
        public int InternacaoProrrogacaoId { get; set; }
    }
}
