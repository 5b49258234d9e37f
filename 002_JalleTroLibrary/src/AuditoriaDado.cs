/*
 * Holds one named value, Variavel with its Valor, recorded against the Documento identified by
 * DocumentoId.
 */
namespace JalleTro.Library
{
    public class AuditoriaDado
    {
        public int AuditoriaDadoId { get; set; }
        public int DocumentoId { get; set; }
        public string Variavel { get; set; }
        public string Valor { get; set; }
    }
}
