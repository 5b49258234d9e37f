/*
 * Transfer shape of an Operadora, without its local OperadoraId key.
 */
namespace JalleTro.Library.DTO
{
    public class OperadoraDTO
    {
        public string NumeroAns { get; set; }
        public string DescricaoOperadora { get; set; }       
    }
}
