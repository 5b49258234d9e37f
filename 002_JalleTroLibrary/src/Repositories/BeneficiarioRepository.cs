/*
 * Repository for Beneficiario rows; it inherits every BaseRepository read and write unchanged.
 */
using JalleTro.Library.Data;
using JalleTro.Library.Entities;

namespace JalleTro.Library.Repositories
{
    public class BeneficiarioRepository : BaseRepository<Beneficiario>
    {
        public BeneficiarioRepository(QRContext context)
            : base(context)
        {
        }
    }
}
