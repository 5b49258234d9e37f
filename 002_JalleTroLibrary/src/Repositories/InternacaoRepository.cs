/*
 * Repository for Internacao whose reads load the Beneficiario, the Prestador, the Procedimentos
 * with their Diretrizes, and the Prorrogacoes with their Procedimentos.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using JalleTro.Library.Data;
using JalleTro.Library.Entities;

namespace JalleTro.Library.Repositories
{
    public class InternacaoRepository : BaseRepository<Internacao>
    {
        public InternacaoRepository(QRContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Every read that goes through Query pays for all of these includes, even when the caller
        /// needs only the Internacao row.
        /// </summary>
        protected override IQueryable<Internacao> Query()
        {
            return _dbSet
                .Include(x => x.Beneficiario)
                .Include(x => x.Prestador)
                .Include(x => x.Procedimentos).ThenInclude(x => x.Diretrizes)
                .Include(x => x.Prorrogacoes).ThenInclude(x => x.Procedimentos);
        }
    }
}
