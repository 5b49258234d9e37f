/*
 * Stored Diretriz keyed by DiretrizId. ProcedimentoId is the foreign key EF Core pairs with the
 * Procedimento navigation, the inverse of Procedimento.Diretrizes.
 */
using System.ComponentModel.DataAnnotations;

namespace JalleTro.Library.Entities
{
    public class Diretriz
    {        
        [Key]
        public int DiretrizId { get; set; }
        public string CodigoTabela { get; set; }
        public int CodigoProcedimento { get; set; }
        public string Titulo { get; set; }
        public string Descricao { get; set; }
        public int CodigoUtilizacao { get; set; }

        public virtual Procedimento Procedimento { get; set; }
        public int ProcedimentoId { get; set; }
    }
}
