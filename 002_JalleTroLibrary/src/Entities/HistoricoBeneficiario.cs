/*
 * Stored history row for one Beneficiario, linked by BeneficiarioId and its navigation; the other
 * columns mirror HistoricoGuiasBeneficiarioDTO field for field.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace JalleTro.Library.Entities
{
    public class HistoricoBeneficiario
    {
        [Key]
        public int HistoricoBeneficiarioId { get; set; }
        public string NumeroGuia { get; set; }
        public string NumeroGuiaPrincipal { get; set; }
        public string Senha { get; set; }
        public DateTime DataSolicitacao { get; set; }
        public string Solicitante { get; set; }
        public string Situacao { get; set; }
        public int BeneficiarioId { get; set; }
        public virtual Beneficiario Beneficiario { get; set; }
    }
}
