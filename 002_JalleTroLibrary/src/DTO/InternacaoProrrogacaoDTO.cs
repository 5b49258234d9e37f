/*
 * Transfer shape of one InternacaoProrrogacao, with its own PrestadorExecutante and procedure
 * list; DataSolicitacao goes through DateTimeConverter.
 */
using System;
using System.Collections.Generic;
using JalleTro.Library.Converters;
using Newtonsoft.Json;

namespace JalleTro.Library.DTO
{
    public class InternacaoProrrogacaoDTO
    {
        public long Id { get; set; }
        public string NumeroGuia { get; set; }
        public PrestadorDTO PrestadorExecutante { get; set; }
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime DataSolicitacao { get; set; }
        /// <summary>
        /// Reuses ProcedimentoDTO, although the entity side stores these as ProcedimentoProrrogacao
        /// rows.
        /// </summary>
        public List<ProcedimentoDTO> ProcedimentosAutorizados { get; set; }
        public string Status { get; set; }
        public int TipoAcomodacaoAutorizada { get; set; }
        public int QuantidadeDiariasAutorizadas { get; set; }
        public string IndicacaoClinica { get; set; }
    }
}
