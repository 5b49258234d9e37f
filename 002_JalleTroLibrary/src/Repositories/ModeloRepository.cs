/*
 * Repository for Modelo rows that uses the plain BaseRepository queries with no extra includes.
 */
using JalleTro.Library.Data;
using JalleTro.Library.Entities;

namespace JalleTro.Library.Repositories
{
    public class ModeloRepository : BaseRepository<Modelo>
    {
        public ModeloRepository(QRContext context)
            : base(context)
        {
        }
    }
}
