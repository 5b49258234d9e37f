/*
 * Records one entry in a beneficiary's history, with its DataSolicitacao, NumeroGuia and
 * NumeroGuiaPrincipal, Senha, Situacao and Solicitante, tied to its Beneficiario by
 * BeneficiarioId.
 */
using System;

namespace JalleTro.Library
{
    public class HistoricoBeneficiario
    {
        public int HistoricoBeneficiarioId { get; set; }
        public int BeneficiarioId { get; set; }
        public DateTime DataSolicitacao { get; set; }
        public string NumeroGuia { get; set; }
        public string NumeroGuiaPrincipal { get; set; }
        public string Senha { get; set; }
        public string Situacao { get; set; }
        public string Solicitante { get; set; }
    }
}
