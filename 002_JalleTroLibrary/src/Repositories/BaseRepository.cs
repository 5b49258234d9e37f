/*
 * Generic EF Core data access over one entity set of QRContext. Reads go through the overridable
 * Query, so Include paths a subclass adds there are loaded by every GetById, Get and GetAsync
 * call. Writes only change the context's tracking state, and no method here saves; changes reach
 * the database only when SaveChanges is called on the context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using JalleTro.Library.Data;

namespace JalleTro.Library.Repositories
{
    public class BaseRepository<TEntity> : IRepository<TEntity> where TEntity : class
    {
        /// <summary>
        /// Repositories given the same QRContext instance share its tracked changes, so those
        /// changes are saved together.
        /// </summary>
        protected QRContext _context;
        protected DbSet<TEntity> _dbSet;

        public BaseRepository(QRContext context)
        {
            _context = context;
            _dbSet = context.Set<TEntity>();
        }

        // The navigations that the callers of a repository read after the query.
        protected virtual IQueryable<TEntity> Query()
        {
            return _dbSet;
        }

        /// <summary>
        /// Despite its name, it takes any predicate and returns the first match with the subclass
        /// includes, or null when nothing matches.
        /// </summary>
        public virtual TEntity GetById(Expression<Func<TEntity, bool>> filter)
        {
            return Query().Where(filter).FirstOrDefault();
        }

        // Searches the entities the context tracks, so those added before SaveChanges are found.
        public TEntity GetByIdLocal(Func<TEntity, bool> filter)
        {
            return _dbSet.Local.FirstOrDefault(filter);
        }

        /// <summary>
        /// A null filter returns every row, and orderBy is applied after the filter.
        /// </summary>
        public virtual List<TEntity> Get(Expression<Func<TEntity, bool>> filter = null, Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>> orderBy = null)
        {
            return Filter(Query(), filter, orderBy).ToList();
        }

        public virtual Task<List<TEntity>> GetAsync(Expression<Func<TEntity, bool>> filter = null, Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>> orderBy = null)
        {
            return Filter(Query(), filter, orderBy).ToListAsync();
        }

        /// <summary>
        /// Starts from _dbSet rather than Query, so only the given include path is loaded, not the
        /// subclass ones.
        /// </summary>
        public Task<List<TEntity>> GetAsyncWithInclude(string include, Expression<Func<TEntity, bool>> filter)
        {
            return Filter(_dbSet.Include(include), filter, null).ToListAsync();
        }

        public void Add(TEntity entity)
        {
            _dbSet.Add(entity);
        }

        public void Edit(TEntity entity)
        {
            // Marks every property as modified and attaches the entity if it is untracked, so the
            // next save writes all of its columns.
            _context.Entry(entity).State = EntityState.Modified;
        }

        public void Delete(TEntity entity)
        {
            _dbSet.Remove(entity);
        }

        public void DeleteRange(IEnumerable<TEntity> entities)
        {
            _dbSet.RemoveRange(entities);
        }

        public void Attach(TEntity entity)
        {
            _dbSet.Attach(entity);
        }

        private static IQueryable<TEntity> Filter(IQueryable<TEntity> query, Expression<Func<TEntity, bool>> filter, Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>> orderBy)
        {
            if (filter != null)
            {
                query = query.Where(filter);
            }
            return orderBy != null ? orderBy(query) : query;
        }
    }
}
