/*
 * Holds one string Valor inside a Tabela, with its own long RemoteId.
 */
namespace JalleTro.Library
{
    public class TabelaValor
    {
        public int TabelaValorId { get; set; }
        public long RemoteId { get; set; }
        public int TabelaId { get; set; }
        public string Valor { get; set; }
    }
}
