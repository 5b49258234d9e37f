/*
 * Groups repositories over a single QRContext so their pending changes are saved together. Each
 * repository property creates its repository on first access and then returns that same instance,
 * and every repository shares the one context. Callers change data through the repositories and
 * then call SaveChanges or SaveChangesAsync. BulkOperation wraps that sequence for a batch with
 * automatic change detection turned off. Dispose releases the context, and after that the
 * repositories can no longer be used.
 */
using System;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using JalleTro.Library.Data;

namespace JalleTro.Library.Repositories
{
    public class UnitOfWork : IDisposable
    {
        /// <summary>
        /// Each UnitOfWork creates and owns its own context, and Dispose(true) disposes it.
        /// </summary>
        private QRContext _context = new QRContext();

        private BeneficiarioRepository _beneficiarioRepository = null;
        private InternacaoRepository _internacaoRepository = null;
        private PrestadorRepository _prestadorRepository = null;
        private ComunicadoRepository _comunicadoRepository = null;
        private ProcedimentoRepository _procedimentoRepository = null;
        private UsuarioRepository _usuarioRepository = null;
        private DocumentoRepository _documentoRepository = null;
        private TabelaRepository _tabelaRepository = null;
        private TabelaValorRepository _tabelaValorRepository = null;
        private ModeloRepository _modeloRepository = null;
        private AuditoriaDadoRepository _auditoriaDadoRepository = null;
        private ParameterRepository _parameterRepository = null;
        private SyncHistoryRepository _syncHistoryRepository = null;
        private OperadoraRepository _operadoraRepository = null;
        private DiretrizRepository _diretrizRepository = null;
        private HistoricoBeneficiarioRepository _historicoBeneficiarioRepository = null;
        private InternacaoProrrogacaoRepository _internacaoProrrogacaoRepo = null;
        private ProcedimentoProrrogacaoRepository _procedimentoProrrogacaoRepository = null;
        /// <summary>
        /// Set after the first Dispose so that later calls do not dispose the context again.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Setting it to true turns off automatic DetectChanges, which speeds up adding many
        /// entities. SaveChanges then saves added entities but does not notice property edits on
        /// entities it already tracks.
        /// </summary>
        public bool BulkInsert { set { _context.ChangeTracker.AutoDetectChangesEnabled = !value; } }

        /// <summary>
        /// The null-coalescing assignment creates the repository once over _context and returns the
        /// cached instance after that. The other repository properties follow the same pattern.
        /// </summary>
        public BeneficiarioRepository BeneficiarioRepo { get { return _beneficiarioRepository ?? (_beneficiarioRepository = new BeneficiarioRepository(_context)); } }
        public InternacaoRepository InternacaoRepo { get { return _internacaoRepository ?? (_internacaoRepository = new InternacaoRepository(_context)); } }
        public PrestadorRepository PrestadorRepo { get { return _prestadorRepository ?? (_prestadorRepository = new PrestadorRepository(_context)); } }
        public ComunicadoRepository ComunicadoRepo { get { return _comunicadoRepository ?? (_comunicadoRepository = new ComunicadoRepository(_context)); } }
        public ProcedimentoRepository ProcedimentoRepo { get { return _procedimentoRepository ?? (_procedimentoRepository = new ProcedimentoRepository(_context)); } }
        public UsuarioRepository UsuarioRepo { get { return _usuarioRepository ?? (_usuarioRepository = new UsuarioRepository(_context)); } }
        public DocumentoRepository DocumentoRepo { get { return _documentoRepository ?? (_documentoRepository = new DocumentoRepository(_context)); } }
        public TabelaRepository TabelaRepo { get { return _tabelaRepository ?? (_tabelaRepository = new TabelaRepository(_context)); } }
        public TabelaValorRepository TabelaValorRepo { get { return _tabelaValorRepository ?? (_tabelaValorRepository = new TabelaValorRepository(_context)); } }
        public ModeloRepository ModeloRepo { get { return _modeloRepository ?? (_modeloRepository = new ModeloRepository(_context)); } }

        public AuditoriaDadoRepository AuditoriaDadoRepo { get { return _auditoriaDadoRepository ?? (_auditoriaDadoRepository = new AuditoriaDadoRepository(_context)); } }
        public ParameterRepository ParameterRepo { get { return _parameterRepository ?? (_parameterRepository = new ParameterRepository(_context)); } }
        public SyncHistoryRepository SyncHistoryRepo { get { return _syncHistoryRepository ?? (_syncHistoryRepository = new SyncHistoryRepository(_context)); } }
        public OperadoraRepository OperadoraRepo { get { return _operadoraRepository ?? (_operadoraRepository = new OperadoraRepository(_context)); } }
        public DiretrizRepository DiretrizRepo { get { return _diretrizRepository ?? (_diretrizRepository = new DiretrizRepository(_context)); } }
        public HistoricoBeneficiarioRepository HistoricoBeneficiarioRepo { get { return _historicoBeneficiarioRepository ?? (_historicoBeneficiarioRepository = new HistoricoBeneficiarioRepository(_context)); } }
        public InternacaoProrrogacaoRepository InternacaoProrrogacaoRepository { get { return _internacaoProrrogacaoRepo ?? (_internacaoProrrogacaoRepo = new InternacaoProrrogacaoRepository(_context)); } }
        public ProcedimentoProrrogacaoRepository ProcedimentoProrrogacaoRepository { get { return _procedimentoProrrogacaoRepository ?? (_procedimentoProrrogacaoRepository = new ProcedimentoProrrogacaoRepository(_context)); } }

        /// <summary>
        /// Applies any pending migrations to the database the context points to before other work
        /// runs.
        /// </summary>
        public void MigrateDatabase()
        {
            _context.Database.Migrate();
        }

        /// <summary>
        /// Commits the tracked changes from every repository in one call, because they all share
        /// _context.
        /// </summary>
        public void SaveChanges()
        {
            _context.SaveChanges();
        }

        public async Task SaveChangesAsync()
        {
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Creates a fresh unit of work, turns off change detection, runs fn, and saves once. If fn
        /// throws, nothing is saved, and the using block still disposes the context.
        /// </summary>
        public static void BulkOperation(Action<UnitOfWork> fn)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                unitOfWork.BulkInsert = true;
                fn(unitOfWork);
                unitOfWork.SaveChanges();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposing is false when the finalizer calls this, so the context is skipped. Managed
        /// objects may already be finalized at that point.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _context.Dispose();
                }
            }
            _disposed = true;
        }

        /// <summary>
        /// Runs only when Dispose was never called, and it only marks the instance as disposed.
        /// </summary>
        ~UnitOfWork()
        {
            Dispose(false);
        }
    }
}
