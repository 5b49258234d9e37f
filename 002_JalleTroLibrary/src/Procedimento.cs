/*
 * Describes one Procedimento within an Internacao, with remote and local ids, codes, authorised
 * quantity, charged value and audit status. The three nullable fields at the end stay null until
 * they are set, which keeps an unanswered quantity or qualitative answer apart from zero or false.
 */
using System;

namespace JalleTro.Library
{
    public class Procedimento
    {
        public int ProcedimentoId { get; set; }
        public long RemoteId { get; set; }
        public DateTime DataSolicitacao { get; set; }
        public int StatusAuditoria { get; set; }
        public long CodigoProcedimento { get; set; }
        public int CodigoTipoTabela { get; set; }
        public string CodigoTabela { get; set; }
        public int QuantidadeAutorizada { get; set; }
        public string Vias { get; set; }
        public int? Pacote { get; set; }
        public decimal ValorCobrado { get; set; }
        public long InternacaoId { get; set; }

        public int CodigoUtilizacao { get; set; }
        public string Descricao { get; set; }
        public bool Excluido { get; set; }

        public long? QuantidadeSetada { get; set; }
        public bool? Qualitativo { get; set; }
        public string RespostaQualitativa { get; set; }

    }
}
