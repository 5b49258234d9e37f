/*
 * Repository for Diretriz rows; reads return only the Diretriz entities, with no includes.
 */
using JalleTro.Library.Data;
using JalleTro.Library.Entities;

namespace JalleTro.Library.Repositories
{
    public class DiretrizRepository : BaseRepository<Diretriz>
    {
        public DiretrizRepository(QRContext context)
            : base(context)
        {
        }
    }
}
