/*
 * Repository for Usuario with only the inherited base operations, bound to the given context.
 */
using JalleTro.Library.Data;
using JalleTro.Library.Entities;

namespace JalleTro.Library.Repositories
{
    public class UsuarioRepository : BaseRepository<Usuario>
    {
        public UsuarioRepository(QRContext context)
            : base(context)
        {
        }
    }
}
