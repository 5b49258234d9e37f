/*
 * Repository for SyncHistory rows that uses the plain BaseRepository queries with no extra
 * includes.
 */
using JalleTro.Library.Data;
using JalleTro.Library.Entities;

namespace JalleTro.Library.Repositories
{
    public class SyncHistoryRepository : BaseRepository<SyncHistory>
    {
        public SyncHistoryRepository(QRContext context)
            : base(context)
        {
        }
    }
}
