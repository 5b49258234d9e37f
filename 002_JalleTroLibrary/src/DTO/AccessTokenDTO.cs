/*
 * Carries a token with its user and device ids, roles and a validity flag. Both dates go through
 * DateTimeConverter, so integer milliseconds are accepted on read and written on output.
 */
using JalleTro.Library.Converters;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalleTro.Library.DTO
{
    public class AccessTokenDTO
    {
        public string Token { get; set; }
        public int UsuarioId { get; set; }
        public int DispositivoId { get; set; }
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime DataCriacao { get; set; }
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime DataValidade { get; set; }
        public List<string> Roles { get; set; }
        public bool Valido { get; set; }
    }
}
