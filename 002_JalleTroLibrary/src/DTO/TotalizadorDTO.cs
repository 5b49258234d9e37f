/*
 * Groups Element instances from the Layout namespace under an IdTotalizador.
 */
using JalleTro.Library.Layout;
using System.Collections.Generic;

namespace JalleTro.Library.DTO
{
    public class TotalizadorDTO
    {
        public int IdTotalizador { get; set; }
        public IEnumerable<Element> CamposTotalizador { get; set; }
    }
}
