/*
 * Names a Tabela and holds its TabelaValor entries, which link back to it through TabelaId.
 */
using System.Collections.Generic;

namespace JalleTro.Library
{
    public class Tabela
    {
        public int TabelaId { get; set; }
        public string Nome { get; set; }
        public string NomeReferencia { get; set; }
        public List<TabelaValor> Valores { get; set; }

    }
}
