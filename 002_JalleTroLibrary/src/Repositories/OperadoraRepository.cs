/*
 * Repository for Operadora rows; it inherits every BaseRepository read and write unchanged.
 */
using JalleTro.Library.Data;
using JalleTro.Library.Entities;

namespace JalleTro.Library.Repositories
{
    public class OperadoraRepository : BaseRepository<Operadora>
    {
        public OperadoraRepository(QRContext context)
            : base(context)
        {
        }
    }
}
