/*
 * Narrows a list of procedures by one search text matched against either the procedure code or the
 * description. A blank search returns the list unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalleTro.Library.Entities;

namespace JalleTro.Droid.Filters
{
    public class ProcedimentoFilter : IFilter<Procedimento>
    {
        #region Propriedades

        public string Pesquisa { get; set; }

        #endregion Propriedades

        #region Métodos Públicos

        public List<Procedimento> ApplyFilter(List<Procedimento> list)
        {
            IEnumerable<Procedimento> colecao = list.AsEnumerable();

            if (!string.IsNullOrWhiteSpace(Pesquisa))
            {
                // The code is matched as a substring of its text form, so a search of "01" keeps
                // code 1010. The description is matched ignoring case, and Pesquisa itself is left
                // unchanged.
                colecao = colecao.Where(x => x.CodigoProcedimento.ToString().Contains(Pesquisa) ||
                                             x.Descricao.ToLower().Contains(Pesquisa.ToLower()));
            }

            return colecao.ToList();
        }

        #endregion Métodos Públicos
    }
}
