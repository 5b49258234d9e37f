/*
 * Repository for Comunicado rows, using BaseRepository's unmodified queries with no related data
 * loaded.
 */
using JalleTro.Library.Data;
using JalleTro.Library.Entities;

namespace JalleTro.Library.Repositories
{
    public class ComunicadoRepository : BaseRepository<Comunicado>
    {
        public ComunicadoRepository(QRContext context)
            : base(context)
        {
        }
    }
}
