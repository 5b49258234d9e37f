/*
 * Mirrors the data columns of the Diretriz entity, without its DiretrizId key or Procedimento
 * link.
 */
namespace JalleTro.Library.DTO
{
    public class DiretrizDTO
    {
        public string CodigoTabela { get; set; }
        public int CodigoProcedimento { get; set; }
        public string Titulo { get; set; }
        public string Descricao { get; set; }
        public int CodigoUtilizacao { get; set; }
    }
}
