/*
 * Repository for Prestador rows; reads return only the Prestador entities, with no includes.
 */
using JalleTro.Library.Data;
using JalleTro.Library.Entities;

namespace JalleTro.Library.Repositories
{
    public class PrestadorRepository : BaseRepository<Prestador>
    {
        public PrestadorRepository(QRContext context)
            : base(context)
        {
        }
    }
}
