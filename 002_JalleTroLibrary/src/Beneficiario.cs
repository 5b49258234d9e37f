/*
 * Describes a beneficiary with identity, card and birth data, plus the HistoricoBeneficiario rows
 * that point back to it through BeneficiarioId.
 */
using System;
using System.Collections.Generic;

namespace JalleTro.Library
{
    public class Beneficiario
    {
        public int BeneficiarioId { get; set; }
        public DateTime DataNascimento { get; set; }
        /// <summary>
        /// Nullable, unlike DataNascimento, so a missing validity date stays null instead of
        /// becoming a default DateTime.
        /// </summary>
        public DateTime? DataValidadeCarteira { get; set; }
        public string CPF { get; set; }
        public string Nome { get; set; }
        public string NumeroCarteira { get; set; }
        public int SexoId { get; set; }

        public List<HistoricoBeneficiario> Historico { get; set; }
    }
}
