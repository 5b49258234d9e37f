/*
 * Repository for ProcedimentoProrrogacao rows; it inherits all BaseRepository reads and writes
 * without loading any related entities.
 */
using JalleTro.Library.Data;
using JalleTro.Library.Entities;

namespace JalleTro.Library.Repositories
{
    public class ProcedimentoProrrogacaoRepository : BaseRepository<ProcedimentoProrrogacao>
    {
        public ProcedimentoProrrogacaoRepository(QRContext context)
            : base(context)
        {
        }
    }
}
