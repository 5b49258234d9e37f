/*
 * Describes a Diretriz that belongs to one Procedimento through ProcedimentoId, with its codes,
 * title and description.
 */
namespace JalleTro.Library
{
    public class Diretriz
    {
        public int DiretrizId { get; set; }
        public int CodigoProcedimento { get; set; }
        public string CodigoTabela { get; set; }
        public int CodigoUtilizacao { get; set; }
        public string Descricao { get; set; }
        public int ProcedimentoId { get; set; }
        public string Titulo { get; set; }
    }
}
