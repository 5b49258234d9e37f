/*
 * Adds a Comunicados table to the QRContext database and describes the whole entity model that
 * exists once that table is added. Up creates the table with an auto-incrementing integer key, and
 * Down drops it again, so applying and then reverting leaves the schema as it was but discards
 * every Comunicados row. Neither method touches any of the other tables described in
 * BuildTargetModel. BuildTargetModel rebuilds the model for EF Core through the migration's
 * TargetModel property. It first declares every entity's properties, key, indexes and table name,
 * and then adds the relationships, all of which cascade on delete.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using JalleTro.Library.Data;

namespace JalleTro.Library.Migrations
{
    /// <summary>
    /// The DbContext attribute binds this migration to QRContext, so it is applied only through
    /// that context. EF Core orders migrations by the id string and records the id in its history
    /// table once the migration is applied, so changing the id makes this migration look unapplied.
    /// </summary>
    [DbContext(typeof(QRContext))]
    [Migration("20191018140528_comunicado")]
    public class comunicado : Migration
    {
        /// <summary>
        /// Builds the new table in a single CreateTable call; both columns and the key constraint
        /// are set there, so no other step is needed for the table to be usable.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Id is non-null and carries the SQLite autoincrement annotation, so the database
            // assigns it on insert. Ativo and DataCriacao are non-null, while the two string
            // columns accept null. For example, a row inserted with only Ativo = true and a
            // creation date gets the next Id and nulls for author and description.
            migrationBuilder.CreateTable(
                    name: "Comunicados",
                    columns:
                        table => new
                                {
                                    Id = table.Column<int>(nullable: false)
                                                .Annotation("Sqlite:Autoincrement", value:true),
                                    Ativo = table.Column<bool>(nullable: false),
                                    AutorComunicado = table.Column<string>(nullable: true),
                                    DataCriacao = table.Column<System.DateTime>(nullable: false),
                                    DescricaoComunicado = table.Column<string>(nullable: true)
                                },
                    constraints: table =>
                                    {
                                        // The named primary key on Id is the only constraint the
                                        // table gets, so nothing here stops duplicate authors or
                                        // descriptions.
                                        table.PrimaryKey("PK_Comunicados", x => x.Id);
                                    });
        }

        /// <summary>
        /// Exact inverse of Up: dropping the table removes its rows along with its structure, and
        /// the drop cannot be undone by running Up again.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Only Comunicados is dropped, because this migration created no other table.
            migrationBuilder.DropTable("Comunicados");
        }
        /// <summary>
        /// Describes entities by string names rather than CLR types, so the model can be built
        /// without loading the entity classes. A property declared without a nullable type mark is
        /// required when it is a value type, while string properties stay optional.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // The model annotation records which EF Core build produced the model; it has no
            // effect on the schema.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.0.2-rtm-10011");

            // Agrupador is a nullable long, so audit rows may have no grouping value. The index on
            // DocumentoId supports looking up a document's audit rows, and the relationship
            // declared further down ties them to Documento.
            modelBuilder.Entity("MigrationTool.AuditoriaDado", b =>
            {
                b.Property<int>("AuditoriaDadoId")
                    .ValueGeneratedOnAdd();

                b.Property<long?>("Agrupador");

                b.Property<int>("DocumentoId");

                b.Property<string>("Valor");

                b.Property<string>("Variavel");

                b.HasKey("AuditoriaDadoId");

                b.HasIndex("DocumentoId");

                b.ToTable("AuditoriaDados");
            });

            // DataNascimento is required, but DataValidadeCarteira is a nullable DateTime, so a
            // beneficiary may be stored without a card expiry date.
            modelBuilder.Entity("MigrationTool.Beneficiario", b =>
            {
                b.Property<int>("BeneficiarioId")
                    .ValueGeneratedOnAdd();

                b.Property<string>("CPF");

                b.Property<System.DateTime>("DataNascimento");

                b.Property<System.DateTime?>("DataValidadeCarteira");

                b.Property<string>("Nome");

                b.Property<string>("NumeroCarteira");

                b.Property<int>("SexoId");

                b.HasKey("BeneficiarioId");

                b.ToTable("Beneficiarios");
            });

            // Matches the table that Up creates: same columns, key and table name. If the two
            // disagree, later model comparisons will see a difference that the schema does not
            // have.
            modelBuilder.Entity("MigrationTool.Comunicado", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<bool>("Ativo");

                b.Property<string>("AutorComunicado");

                b.Property<System.DateTime>("DataCriacao");

                b.Property<string>("DescricaoComunicado");

                b.HasKey("Id");

                b.ToTable("Comunicados");
            });

            // ProcedimentoId is indexed and used below as the foreign key to Procedimento, so a
            // directive is removed when its procedure is deleted.
            modelBuilder.Entity("MigrationTool.Diretriz", b =>
            {
                b.Property<int>("DiretrizId")
                    .ValueGeneratedOnAdd();

                b.Property<int>("CodigoProcedimento");

                b.Property<string>("CodigoTabela");

                b.Property<int>("CodigoUtilizacao");

                b.Property<string>("Descricao");

                b.Property<int>("ProcedimentoId");

                b.Property<string>("Titulo");

                b.HasKey("DiretrizId");

                b.HasIndex("ProcedimentoId");

                b.ToTable("Diretrizes");
            });

            // RemoteId is a nullable long here, so a document can exist locally before it has a
            // remote identifier. By contrast, Internacao, Procedimento and the other entities that
            // declare a RemoteId as long must always have one. Both foreign keys, InternacaoId and
            // ModeloId, are indexed.
            modelBuilder.Entity("MigrationTool.Documento", b =>
            {
                b.Property<int>("DocumentoId")
                    .ValueGeneratedOnAdd();

                b.Property<System.DateTime>("Data");

                b.Property<int>("InternacaoId");

                b.Property<int>("InternalStatus");

                b.Property<int>("ModeloId");

                b.Property<long?>("RemoteId");

                b.Property<int>("RemoteStatus");

                b.HasKey("DocumentoId");

                b.HasIndex("InternacaoId");

                b.HasIndex("ModeloId");

                b.ToTable("Documentos");
            });

            // Each history row belongs to one Beneficiario through BeneficiarioId, and
            // Beneficiario lists these rows in its Historico navigation.
            modelBuilder.Entity("MigrationTool.HistoricoBeneficiario", b =>
            {
                b.Property<int>("HistoricoBeneficiarioId")
                    .ValueGeneratedOnAdd();

                b.Property<int>("BeneficiarioId");

                b.Property<System.DateTime>("DataSolicitacao");

                b.Property<string>("NumeroGuia");

                b.Property<string>("NumeroGuiaPrincipal");

                b.Property<string>("Senha");

                b.Property<string>("Situacao");

                b.Property<string>("Solicitante");

                b.HasKey("HistoricoBeneficiarioId");

                b.HasIndex("BeneficiarioId");

                b.ToTable("HistoricoBeneficiario");
            });

            // Three required foreign keys, each indexed: BeneficiarioId, PrestadorId and
            // UsuarioId. An admission row cannot be saved unless all three point at existing rows.
            modelBuilder.Entity("MigrationTool.Internacao", b =>
            {
                b.Property<int>("InternacaoId")
                    .ValueGeneratedOnAdd();

                b.Property<int>("BeneficiarioId");

                b.Property<int>("CaraterAtendimento");

                b.Property<System.DateTime>("DataAlta");

                b.Property<System.DateTime>("DataInternacao");

                b.Property<string>("DiagnosticoPrincipal");

                b.Property<string>("NumeroGuia");

                b.Property<string>("OperadoraRegistroANS");

                b.Property<int>("PrestadorId");

                b.Property<int>("QuantidadeDiariasAutorizadas");

                b.Property<long>("RemoteId");

                b.Property<string>("Senha");

                b.Property<int>("Status");

                b.Property<string>("StatusInternacao");

                b.Property<int>("TipoAcomodacaoAutorizada");

                b.Property<int>("TipoInternacao");

                b.Property<int>("UsuarioId");

                b.HasKey("InternacaoId");

                b.HasIndex("BeneficiarioId");

                b.HasIndex("PrestadorId");

                b.HasIndex("UsuarioId");

                b.ToTable("Internacoes");
            });

            modelBuilder.Entity("MigrationTool.InternacaoProrrogacao", b =>
            {
                b.Property<int>("InternacaoProrrogacaoId")
                    .ValueGeneratedOnAdd();

                b.Property<System.DateTime>("DataSolicitacao");

                b.Property<string>("IndicacaoClinica");

                b.Property<int>("InternacaoId");

                b.Property<string>("NumeroGuia");

                b.Property<int>("PrestadorId");

                b.Property<int>("QuantidadeDiariasAutorizadas");

                b.Property<long>("RemoteId");

                b.Property<string>("Status");

                b.Property<string>("StatusInternacao");

                b.Property<int>("TipoAcomodacaoAutorizada");

                b.HasKey("InternacaoProrrogacaoId");

                b.HasIndex("InternacaoId");

                b.HasIndex("PrestadorId");

                b.ToTable("InternacaoProrrogacoes");
            });

            modelBuilder.Entity("MigrationTool.Modelo", b =>
            {
                b.Property<int>("ModeloId")
                    .ValueGeneratedOnAdd();

                b.Property<string>("Descricao");

                b.Property<string>("Json");

                b.Property<int>("RemoteId");

                b.HasKey("ModeloId");

                b.ToTable("Modelos");
            });

            modelBuilder.Entity("MigrationTool.Operadora", b =>
            {
                b.Property<int>("OperadoraId")
                    .ValueGeneratedOnAdd();

                b.Property<string>("Descricao");

                b.Property<string>("NumeroAns");

                b.HasKey("OperadoraId");

                b.ToTable("Operadoras");
            });

            // The key is a string column named Key, so each parameter name can appear only once in
            // the table.
            modelBuilder.Entity("MigrationTool.Parameter", b =>
            {
                b.Property<string>("Key")
                    .ValueGeneratedOnAdd();

                b.Property<string>("Value");

                b.HasKey("Key");

                b.ToTable("Parameters");
            });

            // PrestadorId is the key; the string property named Id is an ordinary column with no
            // key or index on it.
            modelBuilder.Entity("MigrationTool.Prestador", b =>
            {
                b.Property<int>("PrestadorId")
                    .ValueGeneratedOnAdd();

                b.Property<string>("Id");

                b.Property<string>("RazaoSocial");

                b.HasKey("PrestadorId");

                b.ToTable("Prestadores");
            });

            // Excluido is a non-null bool column stored on the row. Deleting a procedure still
            // removes its Diretrizes through the cascade declared below.
            modelBuilder.Entity("MigrationTool.Procedimento", b =>
            {
                b.Property<int>("ProcedimentoId")
                    .ValueGeneratedOnAdd();

                b.Property<long>("CodigoProcedimento");

                b.Property<string>("CodigoTabela");

                b.Property<string>("Descricao");

                b.Property<bool>("Excluido");

                b.Property<int>("InternacaoId");

                b.Property<int>("QuantidadeAutorizada");

                b.Property<long>("RemoteId");

                b.HasKey("ProcedimentoId");

                b.HasIndex("InternacaoId");

                b.ToTable("Procedimentos");
            });

            modelBuilder.Entity("MigrationTool.ProcedimentoProrrogacao", b =>
            {
                b.Property<int>("ProcedimentoProrrogacaoId")
                    .ValueGeneratedOnAdd();

                b.Property<long>("CodigoProcedimento");

                b.Property<string>("CodigoTabela");

                b.Property<string>("Descricao");

                b.Property<bool>("Excluido");

                b.Property<int>("InternacaoProrrogacaoId");

                b.Property<int>("QuantidadeAutorizada");

                b.Property<long>("RemoteId");

                b.HasKey("ProcedimentoProrrogacaoId");

                b.HasIndex("InternacaoProrrogacaoId");

                b.ToTable("ProcedimentoProrrogacoes");
            });

            // UsuarioId is indexed and tied to Usuario below, so deleting a user also deletes that
            // user's sync history rows.
            modelBuilder.Entity("MigrationTool.SyncHistory", b =>
            {
                b.Property<int>("SyncHistoryId")
                    .ValueGeneratedOnAdd();

                b.Property<System.DateTime>("Date");

                b.Property<int>("UsuarioId");

                b.HasKey("SyncHistoryId");

                b.HasIndex("UsuarioId");

                b.ToTable("SyncHistory");
            });

            modelBuilder.Entity("MigrationTool.Tabela", b =>
            {
                b.Property<int>("TabelaId")
                    .ValueGeneratedOnAdd();

                b.Property<string>("Nome");

                b.Property<string>("NomeReferencia");

                b.HasKey("TabelaId");

                b.ToTable("Tabelas");
            });

            modelBuilder.Entity("MigrationTool.TabelaValor", b =>
            {
                b.Property<int>("TabelaValorId")
                    .ValueGeneratedOnAdd();

                b.Property<string>("Descricao");

                b.Property<long>("RemoteId");

                b.Property<int>("TabelaId");

                b.Property<string>("Valor");

                b.HasKey("TabelaValorId");

                b.HasIndex("TabelaId");

                b.ToTable("TabelaValores");
            });

            // Usuario is the principal for Internacao and SyncHistory, so removing a user starts
            // the widest cascade in this model.
            modelBuilder.Entity("MigrationTool.Usuario", b =>
            {
                b.Property<int>("UsuarioId")
                    .ValueGeneratedOnAdd();

                b.Property<System.DateTime>("DataValidadeToken");

                b.Property<string>("Funcao");

                b.Property<string>("Nome");

                b.Property<int>("RemoteUsuarioId");

                b.Property<string>("Token");

                b.HasKey("UsuarioId");

                b.ToTable("Usuario");
            });

            // Relationships come after all entities are declared, so both ends of each one exist
            // when it is configured. Calling Entity again with the same name adds to that entity's
            // existing configuration rather than replacing it.
            modelBuilder.Entity("MigrationTool.AuditoriaDado", b =>
            {
                // WithMany() with no argument gives Documento no collection of audit rows; the
                // link can be navigated only from AuditoriaDado.
                b.HasOne("MigrationTool.Documento", "Documento")
                    .WithMany()
                    .HasForeignKey("DocumentoId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("MigrationTool.Diretriz", b =>
            {
                // Procedimento exposes these rows as Diretrizes. Cascade means deleting a
                // Procedimento deletes its directives in the same operation.
                b.HasOne("MigrationTool.Procedimento", "Procedimento")
                    .WithMany("Diretrizes")
                    .HasForeignKey("ProcedimentoId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("MigrationTool.Documento", b =>
            {
                // Cascade chain example: deleting one Internacao deletes its Documentos, and each
                // of those deletes its AuditoriaDados.
                b.HasOne("MigrationTool.Internacao", "Internacao")
                    .WithMany("Documentos")
                    .HasForeignKey("InternacaoId")
                    .OnDelete(DeleteBehavior.Cascade);

                // Modelo has no inverse collection, yet deletes still cascade: removing a Modelo
                // removes every Documento built from it, along with those documents' audit rows.
                b.HasOne("MigrationTool.Modelo", "Modelo")
                    .WithMany()
                    .HasForeignKey("ModeloId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("MigrationTool.HistoricoBeneficiario", b =>
            {
                // The inverse navigation is named Historico on Beneficiario, not
                // HistoricoBeneficiario; code that loads it must use that name.
                b.HasOne("MigrationTool.Beneficiario", "Beneficiario")
                    .WithMany("Historico")
                    .HasForeignKey("BeneficiarioId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("MigrationTool.Internacao", b =>
            {
                // Deleting a Beneficiario therefore removes both its admissions, through this
                // relationship, and its history rows, through the Historico relationship above.
                b.HasOne("MigrationTool.Beneficiario", "Beneficiario")
                    .WithMany()
                    .HasForeignKey("BeneficiarioId")
                    .OnDelete(DeleteBehavior.Cascade);

                // A Prestador deletion cascades into Internacoes here and also directly into
                // InternacaoProrrogacoes through the relationship below.
                b.HasOne("MigrationTool.Prestador", "Prestador")
                    .WithMany()
                    .HasForeignKey("PrestadorId")
                    .OnDelete(DeleteBehavior.Cascade);

                // Deleting a Usuario cascades from Internacoes into Documentos, Procedimentos,
                // Prorrogacoes and their dependents, and separately into SyncHistory.
                b.HasOne("MigrationTool.Usuario", "Usuario")
                    .WithMany()
                    .HasForeignKey("UsuarioId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("MigrationTool.InternacaoProrrogacao", b =>
            {
                // Extensions are reached from an admission through its Prorrogacoes collection,
                // and they are deleted with the admission.
                b.HasOne("MigrationTool.Internacao", "Internacao")
                    .WithMany("Prorrogacoes")
                    .HasForeignKey("InternacaoId")
                    .OnDelete(DeleteBehavior.Cascade);

                // This second required foreign key means an extension cannot be saved without an
                // existing Prestador, whatever its admission's provider is.
                b.HasOne("MigrationTool.Prestador", "Prestador")
                    .WithMany()
                    .HasForeignKey("PrestadorId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("MigrationTool.Procedimento", b =>
            {
                // The Procedimentos collection on Internacao holds these rows. Diretrizes hang off
                // each procedure, so one admission delete can reach three levels down.
                b.HasOne("MigrationTool.Internacao", "Internacao")
                    .WithMany("Procedimentos")
                    .HasForeignKey("InternacaoId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("MigrationTool.ProcedimentoProrrogacao", b =>
            {
                // This relationship mirrors the one between Procedimento and Internacao: an
                // extension's procedures are listed as Procedimentos on InternacaoProrrogacao and
                // removed with it.
                b.HasOne("MigrationTool.InternacaoProrrogacao", "InternacaoProrrogacao")
                    .WithMany("Procedimentos")
                    .HasForeignKey("InternacaoProrrogacaoId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("MigrationTool.SyncHistory", b =>
            {
                // Only SyncHistory knows this link, since Usuario is given no collection of sync
                // rows.
                b.HasOne("MigrationTool.Usuario", "Usuario")
                    .WithMany()
                    .HasForeignKey("UsuarioId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("MigrationTool.TabelaValor", b =>
            {
                // Tabela exposes its rows as Valores; deleting a Tabela deletes every TabelaValor
                // whose TabelaId points to it.
                b.HasOne("MigrationTool.Tabela", "Tabela")
                    .WithMany("Valores")
                    .HasForeignKey("TabelaId")
                    .OnDelete(DeleteBehavior.Cascade);
            });
        }
    }
}
