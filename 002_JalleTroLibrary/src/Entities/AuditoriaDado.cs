/*
 * Holds one audit record for a Documento: a variable name and its value, with an optional
 * Agrupador grouping and an integer key.
 */
#region usings

using System.ComponentModel.DataAnnotations;

#endregion

namespace JalleTro.Library.Entities
{
    public class AuditoriaDado
    {
        [Key]
        public int AuditoriaDadoId { get; set; }

        public string Variavel { get; set; }

        public string Valor { get; set; }

        public long? Agrupador { get; set; }

        public int DocumentoId { get; set; }

        public virtual Documento Documento { get; set; }

    }
}
