/*
 * Document payload whose field values live in Campos; the nullable ids and DataSincronizacao may
 * be absent.
 */
using JalleTro.Library.Converters;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalleTro.Library.DTO
{
    public class DocDTO
    {
        public long Id { get; set; }
        public long? BaseadaEm { get; set; }
        public string Status { get; set; }
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime? DataSincronizacao { get; set; }    
        public long? CodigoModelo { get; set; }
        public long? CodigoInternacao { get; set; }    
        public List<DocCampoDTO> Campos { get; set; }
        /// <summary>
        /// Campos starts as an empty list, so callers can add fields without a null check, and a
        /// payload without Campos leaves it empty.
        /// </summary>
        public DocDTO()
        {
            this.Campos = new List<DocCampoDTO>();
        }
    }
}
