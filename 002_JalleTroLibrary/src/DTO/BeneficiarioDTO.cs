/*
 * Both dates use DateTimeConverter. ValidadeCarteira is nullable, so it stays null when absent,
 * while DataNascimento falls back to default(DateTime).
 */
using JalleTro.Library.Converters;
using System;
using Newtonsoft.Json;

namespace JalleTro.Library.DTO
{
    public class BeneficiarioDTO
    {
        public string Nome { get; set; }
        public string Cpf { get; set; }
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime DataNascimento { get; set; }
        public int SexoId { get; set; }
        public string NumeroCarteira { get; set; }
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime? ValidadeCarteira { get; set; }
    }
}
