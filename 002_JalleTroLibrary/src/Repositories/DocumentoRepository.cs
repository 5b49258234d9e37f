/*
 * Repository for Documento whose GetById, Get and GetAsync also load each document's Modelo, so
 * callers can read it without a second query.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using JalleTro.Library.Data;
using JalleTro.Library.Entities;

namespace JalleTro.Library.Repositories
{
    public class DocumentoRepository : BaseRepository<Documento>
    {
        public DocumentoRepository(QRContext context)
            : base(context)
        {
        }

        protected override IQueryable<Documento> Query()
        {
            return _dbSet
                .Include(x => x.Modelo);
        }
    }
}
