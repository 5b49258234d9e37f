/*
 * Repository for Procedimento whose GetById, Get and GetAsync also load each Procedimento's
 * Diretrizes collection.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using JalleTro.Library.Data;
using JalleTro.Library.Entities;

namespace JalleTro.Library.Repositories
{
    public class ProcedimentoRepository : BaseRepository<Procedimento>
    {
        public ProcedimentoRepository(QRContext context)
            : base(context)
        {
        }

        protected override IQueryable<Procedimento> Query()
        {
            return _dbSet
                .Include(x => x.Diretrizes);
        }
    }
}
