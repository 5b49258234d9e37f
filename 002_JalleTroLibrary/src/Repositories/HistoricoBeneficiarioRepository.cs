/*
 * Repository for HistoricoBeneficiario rows; it inherits all BaseRepository reads and writes
 * without loading any related entities.
 */
using JalleTro.Library.Data;
using JalleTro.Library.Entities;

namespace JalleTro.Library.Repositories
{
    public class HistoricoBeneficiarioRepository : BaseRepository<HistoricoBeneficiario>
    {
        public HistoricoBeneficiarioRepository(QRContext context)
            : base(context)
        {
        }
    }
}
