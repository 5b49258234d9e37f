/*
 * One row of a TabelaDTO: Valor, its DsValor text and an Ativo flag.
 */
namespace JalleTro.Library.DTO
{
    public class TabelaValorDTO
    {
        public long Id { get; set; }
        public string Valor { get; set; }
        public string DsValor { get; set; }
        public bool Ativo { get; set; }
    }
}
