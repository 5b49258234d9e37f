/*
 * Carries beneficiary fields under lower-case names; both dates and sexo are nullable, so an
 * absent value stays null rather than turning into a default.
 */
using System;

namespace JalleTro.Library.Data.Dtos
{
    public class BeneficiarioDto
    {
        public string cpf { get; set; }
        public DateTime? dataNascimento { get; set; }
        public DateTime? dataValidadeCarteira { get; set; }
        public string nome { get; set; }
        public string numeroCarteira { get; set; }
        public int? sexo { get; set; }
    }
}
