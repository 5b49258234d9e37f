/*
 * Stored document tied to one Modelo and one Internacao through int foreign keys, with a nullable
 * RemoteId and two int status columns.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace JalleTro.Library.Entities
{
    public class Documento
    {
        [Key]
        public int DocumentoId { get; set; }
        public DateTime Data { get; set; }
        public int RemoteStatus { get; set; }
        public int InternalStatus { get; set; }
        public long? RemoteId { get; set; }
        public virtual Modelo Modelo { get; set; }
        public int ModeloId { get; set; }
        public virtual Internacao Internacao { get; set; }
        public int InternacaoId { get; set; }

        /// <summary>
        /// Joins DocumentoId, the Modelo text from Modelo.ToString and the culture-dependent short
        /// date with underscores; if Modelo is not loaded, string.Format puts an empty string in
        /// its place.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}_{1}_{2}", this.DocumentoId, this.Modelo, this.Data.ToShortDateString());
        }
    }
}
