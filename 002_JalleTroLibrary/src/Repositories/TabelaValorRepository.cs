/*
 * Adds a TabelaValor row with raw SQL, linked to the given TabelaId, and stores the DTO's Id as
 * RemoteId.
 */
using Microsoft.EntityFrameworkCore;
using JalleTro.Library.Data;
using JalleTro.Library.DTO;
using JalleTro.Library.Entities;

namespace JalleTro.Library.Repositories
{
    public class TabelaValorRepository : BaseRepository<TabelaValor>
    {
        public TabelaValorRepository(QRContext context)
            : base(context)
        {
        }

        public void QueryAdd(TabelaValorDTO tabelaValor, int tabelaId)
        {
            // ExecuteSqlCommand turns {0}..{3} into database parameters. The row is written at
            // once, outside change tracking and SaveChanges.
            _context.Database.ExecuteSqlCommand("INSERT INTO [TabelaValores] (RemoteId, TabelaId, Valor, Descricao) VALUES ({0}, {1}, {2}, {3})", tabelaValor.Id, tabelaId, tabelaValor.Valor, tabelaValor.DsValor);
        }
    }
}
