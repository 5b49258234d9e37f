/*
 * Entity for a beneficiary, holding identity, birth date and card data, plus the history rows
 * linked to it through Historico.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace JalleTro.Library.Entities
{
    public class Beneficiario
    {
        [Key]
        public int BeneficiarioId { get; set; }

        public string Nome { get; set; }

        public string CPF { get; set; }

        public DateTime DataNascimento { get; set; }

        public int SexoId { get; set; }

        public string NumeroCarteira { get; set; }

        public DateTime? DataValidadeCarteira { get; set; }

        public virtual List<HistoricoBeneficiario> Historico { get; set; }

        /// <summary>
        /// Historico starts as an empty list, so callers can add entries to a new beneficiary
        /// without a null check.
        /// </summary>
        public Beneficiario()
        {
            Historico = new List<HistoricoBeneficiario>();
        }
    }
}
