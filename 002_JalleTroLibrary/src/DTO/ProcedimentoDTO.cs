/*
 * CodigoInternacao is a long here, while the Procedimento entity links through an int InternacaoId
 * and keeps a separate long RemoteId.
 */
namespace JalleTro.Library.DTO
{
    public class ProcedimentoDTO
    {        
        public long Id { get; set; }
        public long CodigoInternacao { get; set; }
        public string CodigoTabela { get; set; }
        public long CodigoProcedimento { get; set; }
        public string DescricaoProcedimento { get; set; }
        public int QuantidadeAutorizada { get; set; }
    }
}
