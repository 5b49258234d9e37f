/*
 * Entity Framework Core context that keeps the library's entities in one SQLite file,
 * AuditoriaConcorrente.db, inside the user's Documents folder. The constructor resolves that
 * folder, and OnConfiguring builds the connection string from it each time the context is
 * configured. There is no OnModelCreating, so keys and relations come from [Key] attributes,
 * foreign key properties and EF naming conventions.
 */
using System;
using Microsoft.EntityFrameworkCore;

namespace JalleTro.Library.Data
{
    using JalleTro.Library.Entities;

    public class QRContext : DbContext
    {        
        public virtual DbSet<Internacao> Internacoes { get; set; }
        public virtual DbSet<Documento> Documentos { get; set; }
        public virtual DbSet<Comunicado> Comunicados { get; set; }
        public virtual DbSet<Procedimento> Procedimentos { get; set; }
        public virtual DbSet<Beneficiario> Beneficiarios { get; set; }
        public virtual DbSet<Prestador> Prestadores { get; set; }
        public virtual DbSet<Tabela> Tabelas { get; set; }
        public virtual DbSet<TabelaValor> TabelaValores { get; set; }
        public virtual DbSet<Modelo> Modelos { get; set; }
        public virtual DbSet<AuditoriaDado> AuditoriaDados { get; set; }
        public virtual DbSet<Parameter> Parameters { get; set; }
        public virtual DbSet<SyncHistory> SyncHistory { get; set; }
        public virtual DbSet<Operadora> Operadoras { get; set; }
        public virtual DbSet<Diretriz> Diretrizes { get; set; }
        public virtual DbSet<HistoricoBeneficiario> HistoricoBeneficiario { get; set; }
        public virtual DbSet<InternacaoProrrogacao> InternacaoProrrogacoes { get; set; }
        public virtual DbSet<ProcedimentoProrrogacao> ProcedimentoProrrogacoes { get; set; }
        
        /// <summary>
        /// Empty until the constructor runs; OnConfiguring relies on it having been set.
        /// </summary>
        string _dbPath = "";        
        
        public QRContext()
        {
            _dbPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {            
            // With Documents at /data/Documents, the string becomes
            // "Filename=/data/Documents/AuditoriaConcorrente.db". No constructor takes
            // DbContextOptions, so the location can only change here or through _dbPath.
            optionsBuilder.UseSqlite("Filename=" + System.IO.Path.Combine(this._dbPath, "AuditoriaConcorrente.db"));                        
        }
    }
}
