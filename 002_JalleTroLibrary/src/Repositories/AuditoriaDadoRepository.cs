/*
 * Repository for AuditoriaDado rows that uses the plain BaseRepository queries with no extra
 * includes.
 */
using JalleTro.Library.Data;
using JalleTro.Library.Entities;

namespace JalleTro.Library.Repositories
{
    public class AuditoriaDadoRepository : BaseRepository<AuditoriaDado>
    {
        public AuditoriaDadoRepository(QRContext context)
            : base(context)
        {
        }
    }
}
