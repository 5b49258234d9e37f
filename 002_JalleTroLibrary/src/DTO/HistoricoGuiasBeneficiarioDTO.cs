/*
 * One history row, matching HistoricoBeneficiario without its key and beneficiary link;
 * DataSolicitacao goes through DateTimeConverter.
 */
using JalleTro.Library.Converters;
using System;
using Newtonsoft.Json;

namespace JalleTro.Library.DTO
{
    public class HistoricoGuiasBeneficiarioDTO
    {
        public string NumeroGuia { get; set; }
        public string NumeroGuiaPrincipal { get; set; }
        public string Senha { get; set; }
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime DataSolicitacao { get; set; }
        public string Solicitante { get; set; }
        public string Situacao { get; set; }
    }
}
