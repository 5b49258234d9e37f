/*
 * Links one Internacao to one Modelo and stamps the link with a Data value; AuditoriaDado rows
 * refer back to it by DocumentoId.
 */
using System;

namespace JalleTro.Library
{
    public class Documento
    {
        public int DocumentoId { get; set; }
        public DateTime Data { get; set; }
        public int InternacaoId { get; set; }
        public int ModeloId { get; set; }
    }
}
