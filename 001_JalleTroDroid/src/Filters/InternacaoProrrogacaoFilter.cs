/*
 * Narrows a list of admission extensions to those whose guide number contains the search text,
 * ignoring case; a blank search returns every item.
 */
using System.Collections.Generic;
using System.Linq;
using JalleTro.Library.Entities;

namespace JalleTro.Droid.Filters
{
    public class InternacaoProrrogacaoFilter : IFilter<InternacaoProrrogacao>
    {
        public string NumeroGuia { get; set; }

        public List<InternacaoProrrogacao> ApplyFilter(List<InternacaoProrrogacao> list)
        {
            IEnumerable<InternacaoProrrogacao> colecao = list.AsEnumerable();

            if (!string.IsNullOrWhiteSpace(NumeroGuia))
            {
                // The lowercased text is stored back into the property, so later reads of
                // NumeroGuia return the lowercased form.
                NumeroGuia = NumeroGuia.ToLower();
                colecao = colecao.Where(x => x.NumeroGuia.ToLower().Contains(NumeroGuia));
            }

            return colecao?.ToList();
        }
    }
}
