/*
 * Generic data access contract for a class entity: add, edit and delete, plus reads with an
 * optional filter and ordering, either synchronously or asynchronously.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace JalleTro.Library.Repositories
{
    public interface IRepository<TEntity> where TEntity : class
    {
        void Add(TEntity entity);
        void Edit(TEntity entity);
        void Delete(TEntity entity);
        /// <summary>
        /// The filter is an Expression, so a provider such as EF Core can translate it into a
        /// query, while orderBy is a plain delegate applied to the IQueryable.
        /// </summary>
        List<TEntity> Get(Expression<System.Func<TEntity, bool>> filter = null,
            System.Func<System.Linq.IQueryable<TEntity>, System.Linq.IOrderedQueryable<TEntity>> orderBy = null);
        Task<List<TEntity>> GetAsync(Expression<System.Func<TEntity, bool>> filter = null,
            System.Func<System.Linq.IQueryable<TEntity>, System.Linq.IOrderedQueryable<TEntity>> orderBy = null);
    }
}
