/*
 * Repository for Parameter rows, using BaseRepository's unmodified queries with no related data
 * loaded.
 */
using JalleTro.Library.Data;
using JalleTro.Library.Entities;

namespace JalleTro.Library.Repositories
{
    public class ParameterRepository : BaseRepository<Parameter>
    {
        public ParameterRepository(QRContext context)
            : base(context)
        {
        }
    }
}
