/*
 * Nested transfer shape of an Internacao, embedding PrestadorDTO, BeneficiarioDTO, procedure lists
 * and InternacaoProrrogacaoDTO records, so one JSON object carries the whole graph.
 */
using System;
using System.Collections.Generic;
using JalleTro.Library.Converters;
using Newtonsoft.Json;

namespace JalleTro.Library.DTO
{
    public class InternacaoDTO
    {
        public long Id { get; set; }
        public string NumeroGuia { get; set; }
        public PrestadorDTO PrestadorExecutante { get; set; }
        public BeneficiarioDTO Beneficiario { get; set; }
        public string OperadoraRegistroANS { get; set; }
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime DataInternacao { get; set; }
        public int TipoInternacao { get; set; }
        public int CaraterAtendimento { get; set; }
        public string DiagnosticoPrincipal { get; set; }
        /// <summary>
        /// Status is a string here, whereas the Internacao entity has an int Status and a separate
        /// string StatusInternacao.
        /// </summary>
        public string Status { get; set; }
        public int TipoAcomodacaoAutorizada { get; set; }
        public int QuantidadeDiariasAutorizadas { get; set; }
        public string TipoSolicitacao { get; set; }
        /// <summary>
        /// Unlike Campos in DocDTO, these lists are not initialized, so they stay null when the
        /// JSON omits them.
        /// </summary>
        public List<ProcedimentoDTO> ProcedimentosAutorizados { get; set; }
        public List<InternacaoProrrogacaoDTO> Prorrogacoes { get; set; }
        public string Senha { get; set; }
    }
}
