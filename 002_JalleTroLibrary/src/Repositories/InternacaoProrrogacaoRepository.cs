/*
 * Repository for InternacaoProrrogacao whose reads load the related Internacao together with its
 * Beneficiario, plus the Prestador and the Procedimentos, all in the same query.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using JalleTro.Library.Data;
using JalleTro.Library.Entities;

namespace JalleTro.Library.Repositories
{
    public class InternacaoProrrogacaoRepository : BaseRepository<InternacaoProrrogacao>
    {
        public InternacaoProrrogacaoRepository(QRContext context)
            : base(context)
        {
        }

        /// <summary>
        /// GetAsyncWithInclude bypasses this override and loads only its own path.
        /// </summary>
        protected override IQueryable<InternacaoProrrogacao> Query()
        {
            return _dbSet
                .Include(x => x.Internacao).ThenInclude(x => x.Beneficiario)
                .Include(x => x.Prestador)
                .Include(x => x.Procedimentos);
        }
    }
}
