/*
 * Transfer shape of a Comunicado. Id is a string here but an int key on the entity, so mapping
 * between them needs a conversion.
 */
using System;
using JalleTro.Library.Converters;
using Newtonsoft.Json;

namespace JalleTro.Library.DTO
{
    public class ComunicadoDTO
    {
        public string Id { get; set; }
        public string DescricaoComunicado { get; set; }
        public string AutorComunicado { get; set; }
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime DataCriacao { get; set; }
        public bool Ativo { get; set; }
    }    
}
