/*
 * Reads Tabela entities through the shared context and loads each one's Valores collection on list
 * reads. GetById takes the first row that matches the filter. Get and GetAsync build one query in
 * this order: include Valores, apply the optional filter, apply the optional ordering, then run
 * it.
 */
using Microsoft.EntityFrameworkCore;
using JalleTro.Library.Data;
using JalleTro.Library.Entities;

using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace JalleTro.Library.Repositories
{
    public class TabelaRepository : BaseRepository<Tabela>
    {
        public TabelaRepository(QRContext context)
            : base(context)
        {
        }

        public override Tabela GetById(Expression<System.Func<Tabela, bool>> filter)
        {
            // Returns null when no row matches, and it does not include Valores, unlike Get.
            return _dbSet.Where(filter).FirstOrDefault();
        }

        public override List<Tabela> Get(Expression<System.Func<Tabela, bool>> filter = null, System.Func<IQueryable<Tabela>, IOrderedQueryable<Tabela>> orderBy = null)
        {
            // Include loads Valores in the same database query, so the returned Tabela objects
            // come back with their values filled in.
            IQueryable<Tabela> query = _dbSet.AsQueryable().Include(x => x.Valores);

            if (filter != null)
            {
                query = query.Where(filter);
            }

            if (orderBy != null)
            {
                // orderBy gets the query after the filter, so sorting runs in the database over
                // the filtered rows only.
                return orderBy(query).ToList();
            }
            else
            {
                return query.ToList();
            }
        }

        public override async Task<List<Tabela>> GetAsync(Expression<System.Func<Tabela, bool>> filter = null, System.Func<IQueryable<Tabela>, IOrderedQueryable<Tabela>> orderBy = null)
        {
            // Same query shape as Get, but it is run asynchronously with ToListAsync.
            IQueryable<Tabela> query = _dbSet.AsQueryable().Include(x => x.Valores);

            if (filter != null)
            {
                query = query.Where(filter);
            }

            if (orderBy != null)
            {
                return await orderBy(query).ToListAsync();
            }
            else
            {
                return await query.ToListAsync();
            }
        }
    }
}
