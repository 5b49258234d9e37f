/*
 * One field of a DocDTO. VariavelValor is typed object, so Json.NET fills it with a primitive or a
 * JToken.
 */
using JalleTro.Library.Converters;
using System;
using Newtonsoft.Json;

namespace JalleTro.Library.DTO
{
    public class DocCampoDTO
    {
        public string VariavelCodigo { get; set; }
        public object VariavelValor { get; set; }
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime DataRegistro { get; set; }    
        public long? CodigoAgrupador { get; set; }
    }
}
