/*
 * Table payload with its rows in Dados. TabelaId holds a nested TabelaReferenciaDTO, not a number.
 */
using System.Collections.Generic;

namespace JalleTro.Library.DTO
{
    public class TabelaDTO
    {
        public long Id { get; set; }
        public string Nome { get; set; }
        public TabelaReferenciaDTO TabelaId { get; set; }
        public string ClasseImplementacao { get; set; }

        public List<TabelaValorDTO> Dados { get; set; }

        /// <summary>
        /// Dados starts empty, so rows can be added without a null check.
        /// </summary>
        public TabelaDTO()
        {
            this.Dados = new List<TabelaValorDTO>();
        }
    }
}
