/*
 * Narrows a list of admissions by any mix of patient name, provider id or name, admission date,
 * guide number and authorization code, combining the active criteria with AND; unset criteria are
 * skipped, so an empty filter returns the whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalleTro.Library.Entities;

namespace JalleTro.Droid.Filters
{
    public class InternacaoFilter : IFilter<Internacao>
    {
        public string NomeBeneficiario { get; set; }

        public string NomePrestador { get; set; }

        public int PrestadorId { get; set; }

        public DateTime? DataInternacao { get; set; }

        public string NumeroGuia { get; set; }

        public string Senha { get; set; }

        public List<Internacao> ApplyFilter(List<Internacao> list)
        {
            IEnumerable<Internacao> colecao = list.AsEnumerable();

            if (!string.IsNullOrWhiteSpace(NomeBeneficiario))
            {
                // The lowercased name is written back to the property, so the caller's value is
                // changed after the first call.
                NomeBeneficiario = NomeBeneficiario.ToLower();
                colecao = colecao.Where(x => x.Beneficiario.Nome.ToLower().Contains(NomeBeneficiario));
            }

            // A provider id above zero takes priority, and NomePrestador is ignored. Id 0 falls
            // back to substring matching on the provider's company name, and items with no company
            // name never match.
            if (PrestadorId > 0)
            {
                colecao = colecao.Where(x => x.PrestadorId == PrestadorId);
            }
            else if (!string.IsNullOrWhiteSpace(NomePrestador))
            {
                NomePrestador = NomePrestador.ToLower();
                colecao = colecao.Where(x => x.Prestador.RazaoSocial != null && x.Prestador.RazaoSocial.ToLower().Contains(NomePrestador));
            }

            if (DataInternacao.HasValue)
            {
                // Only the day is compared: the picker gives midnight, admissions carry their time.
                colecao = colecao.Where(x => x.DataInternacao.Date == DataInternacao.Value.Date);
            }

            if (!string.IsNullOrWhiteSpace(NumeroGuia))
            {
                // Unlike the name filters, guide number and authorization code must match exactly
                // and case-sensitively.
                colecao = colecao.Where(x => x.NumeroGuia == NumeroGuia);
            }

            if (!string.IsNullOrWhiteSpace(Senha))
            {
                colecao = colecao.Where(x => x.Senha == Senha);
            }

            return colecao?.ToList();
        }
    }
}
