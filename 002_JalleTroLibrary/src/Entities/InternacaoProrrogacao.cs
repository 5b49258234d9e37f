/*
 * Stored InternacaoProrrogacao belonging to one Internacao through InternacaoId, with its own
 * Prestador and a list of ProcedimentoProrrogacao rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace JalleTro.Library.Entities
{
    public class InternacaoProrrogacao
    {
        [Key]
        public int InternacaoProrrogacaoId { get; set; }
        public long RemoteId { get; set; }
        public string NumeroGuia { get; set; }
        public DateTime DataSolicitacao { get; set; }
        public string StatusInternacao { get; set; }
        public int TipoAcomodacaoAutorizada { get; set; }
        public int QuantidadeDiariasAutorizadas { get; set; }
        /// <summary>
        /// Status is text here, unlike the int Status on Internacao.
        /// </summary>
        public string Status { get; set; }
        public string IndicacaoClinica { get; set; }

        public virtual List<ProcedimentoProrrogacao> Procedimentos { get; set; }

        public int PrestadorId { get; set; }
        public virtual Prestador Prestador { get; set; }

        public int InternacaoId { get; set; }
        public virtual Internacao Internacao { get; set; }

        /// <summary>
        /// Procedimentos starts empty, so items can be added before saving.
        /// </summary>
        public InternacaoProrrogacao()
        {
            this.Procedimentos = new List<ProcedimentoProrrogacao>();
        }
    }
}
