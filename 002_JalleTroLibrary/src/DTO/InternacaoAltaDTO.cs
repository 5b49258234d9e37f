/*
 * Pairs a GuiaId with DataFimInternacao, exchanged as milliseconds through DateTimeConverter.
 */
using JalleTro.Library.Converters;
using System;
using Newtonsoft.Json;

namespace JalleTro.Library.DTO
{
    public class InternacaoAltaDTO
    {   
        public long GuiaId { get; set; }
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime DataFimInternacao { get; set; }
    }
}
