/*
 * Adds a Diretrizes table to the QRContext database, where each row belongs to one Procedimentos
 * row through a required foreign key. Up creates the table, its primary key, the cascade-delete
 * link to Procedimentos and an index on that link. Down removes the table again. BuildTargetModel
 * describes the whole entity model as it stands once this step is applied, so EF Core can compare
 * the next model change against it. The Procedimentos table must already exist before Up runs,
 * because the foreign key refers to it.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using JalleTro.Library.Data;

namespace JalleTro.Library.Migrations
{
    /// <summary>
    /// DbContext ties this migration to QRContext. The Migration id fixes where this step falls in
    /// the sequence: EF Core applies migrations in id order and records applied ids in its history
    /// table.
    /// </summary>
    [DbContext(typeof(QRContext))]
    [Migration("20180108123303_Diretriz")]
    public class Diretriz : Migration
    {
        /// <summary>
        /// Runs when the database is moved forward past this migration. Three steps run in order:
        /// create the table, add its constraints, then create the index.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The int columns are declared non-nullable, so a row always carries a procedure code,
            // a usage code and a ProcedimentoId. The string columns (CodigoTabela, Descricao,
            // Titulo) may be null.
            migrationBuilder.CreateTable(
                name: "Diretrizes",
                columns: table => new
                {
                    DiretrizId = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                    CodigoProcedimento = table.Column<int>(nullable: false),
                    CodigoTabela = table.Column<string>(nullable: true),
                    CodigoUtilizacao = table.Column<int>(nullable: false),
                    Descricao = table.Column<string>(nullable: true),
                    ProcedimentoId = table.Column<int>(nullable: false),
                    Titulo = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    // DiretrizId alone is the key, so Diretriz rows are identified by that single
                    // id.
                    table.PrimaryKey("PK_Diretrizes", x => x.DiretrizId);
                    // Because ProcedimentoId is non-nullable, every Diretriz must point at an
                    // existing Procedimento. Cascade means deleting a Procedimento also deletes
                    // all Diretrizes rows that point at it.
                    table.ForeignKey(
                        name: "FK_Diretrizes_Procedimentos_ProcedimentoId",
                        column: x => x.ProcedimentoId,
                        principalTable: "Procedimentos",
                        principalColumn: "ProcedimentoId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes the foreign key column, so fetching the Diretrizes of one Procedimento
            // avoids a full table scan. The cascade delete also uses this index to find the child
            // rows.
            migrationBuilder.CreateIndex(
                name: "IX_Diretrizes_ProcedimentoId",
                table: "Diretrizes",
                column: "ProcedimentoId");
        }

        /// <summary>
        /// Reverses Up when the database is rolled back before this migration. Any Diretrizes data
        /// is lost.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its primary key, foreign key and index, so they need
            // no separate drop calls.
            migrationBuilder.DropTable(
                name: "Diretrizes");
        }

        /// <summary>
        /// Builds the full model, not just the Diretriz part, because EF Core compares whole models
        /// between migrations. Entities are referenced by string name, so no entity classes need to
        /// be loaded.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Records which EF Core tooling produced this model snapshot.
            modelBuilder
                .HasAnnotation("ProductVersion", "2.0.1-rtm-125");

            // First pass: each entity's scalar properties, key, indexes and table name.
            // Relationships are added in a second pass further down.
            modelBuilder.Entity("MigrationTool.AuditoriaDado", b =>
                {
                    b.Property<int>("AuditoriaDadoId")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("DocumentoId");

                    b.Property<string>("Valor");

                    b.Property<string>("Variavel");

                    b.HasKey("AuditoriaDadoId");

                    b.HasIndex("DocumentoId");

                    b.ToTable("AuditoriaDados");
                });

            modelBuilder.Entity("MigrationTool.Beneficiario", b =>
                {
                    b.Property<int>("BeneficiarioId")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("CPF");

                    b.Property<DateTime>("DataNascimento");

                    b.Property<DateTime?>("DataValidadeCarteira");

                    b.Property<string>("Nome");

                    b.Property<string>("NumeroCarteira");

                    b.Property<int>("SexoId");

                    b.HasKey("BeneficiarioId");

                    b.ToTable("Beneficiarios");
                });

            // Mirrors the columns, key and index that Up creates, so the snapshot matches the
            // database after Up runs.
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

            modelBuilder.Entity("MigrationTool.Documento", b =>
                {
                    b.Property<int>("DocumentoId")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("Data");

                    b.Property<int>("InternacaoId");

                    b.Property<int>("ModeloId");

                    b.HasKey("DocumentoId");

                    b.HasIndex("InternacaoId");

                    b.HasIndex("ModeloId");

                    b.ToTable("Documentos");
                });

            modelBuilder.Entity("MigrationTool.Internacao", b =>
                {
                    b.Property<int>("InternacaoId")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("BeneficiarioId");

                    b.Property<int>("CaraterAtendimento");

                    b.Property<DateTime>("DataAlta");

                    b.Property<DateTime>("DataInternacao");

                    b.Property<string>("DiagnosticoPrincipal");

                    b.Property<string>("NumeroGuia");

                    b.Property<string>("OperadoraRegistroANS");

                    b.Property<int>("PrestadorId");

                    b.Property<int>("QuantidadeDiariasAutorizadas");

                    // RemoteId is a long here and on Procedimento and TabelaValor, but an int on
                    // Modelo.
                    b.Property<long>("RemoteId");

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

            // Parameter is keyed by a string Key rather than an int id, so each key string can
            // appear only once.
            modelBuilder.Entity("MigrationTool.Parameter", b =>
                {
                    b.Property<string>("Key")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Value");

                    b.HasKey("Key");

                    b.ToTable("Parameters");
                });

            modelBuilder.Entity("MigrationTool.Prestador", b =>
                {
                    b.Property<int>("PrestadorId")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Id");

                    b.Property<string>("RazaoSocial");

                    b.HasKey("PrestadorId");

                    b.ToTable("Prestadores");
                });

            // Procedimento is the principal for the new Diretriz relationship. It is itself a
            // child of Internacao through InternacaoId.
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

            modelBuilder.Entity("MigrationTool.SyncHistory", b =>
                {
                    b.Property<int>("SyncHistoryId")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("Date");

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

                    b.Property<long>("RemoteId");

                    b.Property<int>("TabelaId");

                    b.Property<string>("Valor");

                    b.HasKey("TabelaValorId");

                    b.HasIndex("TabelaId");

                    b.ToTable("TabelaValores");
                });

            modelBuilder.Entity("MigrationTool.Usuario", b =>
                {
                    b.Property<int>("UsuarioId")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTime>("DataValidadeToken");

                    b.Property<string>("Funcao");

                    b.Property<string>("Nome");

                    b.Property<int>("RemoteUsuarioId");

                    b.Property<string>("Token");

                    b.HasKey("UsuarioId");

                    b.ToTable("Usuario");
                });

            // Second pass: relationships. A WithMany call with a name gives the principal a
            // collection navigation of that name. A WithMany() with no argument leaves the
            // principal without one.
            modelBuilder.Entity("MigrationTool.AuditoriaDado", b =>
                {
                    b.HasOne("MigrationTool.Documento", "Documento")
                        .WithMany()
                        .HasForeignKey("DocumentoId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Matches the foreign key in Up, and adds a Diretrizes collection on Procedimento and
            // a Procedimento reference on Diretriz.
            modelBuilder.Entity("MigrationTool.Diretriz", b =>
                {
                    b.HasOne("MigrationTool.Procedimento", "Procedimento")
                        .WithMany("Diretrizes")
                        .HasForeignKey("ProcedimentoId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Documento depends on two principals, so deleting either an Internacao or a Modelo
            // deletes its Documentos, and through them their AuditoriaDados rows.
            modelBuilder.Entity("MigrationTool.Documento", b =>
                {
                    b.HasOne("MigrationTool.Internacao", "Internacao")
                        .WithMany("Documentos")
                        .HasForeignKey("InternacaoId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("MigrationTool.Modelo", "Modelo")
                        .WithMany()
                        .HasForeignKey("ModeloId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Cascades chain through the model. Deleting one Usuario removes its Internacoes and
            // SyncHistory rows. Each removed Internacao then takes its Documentos and
            // Procedimentos. Those in turn take their AuditoriaDados and Diretrizes. Beneficiario
            // and Prestador deletions start the same chain.
            modelBuilder.Entity("MigrationTool.Internacao", b =>
                {
                    b.HasOne("MigrationTool.Beneficiario", "Beneficiario")
                        .WithMany()
                        .HasForeignKey("BeneficiarioId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("MigrationTool.Prestador", "Prestador")
                        .WithMany()
                        .HasForeignKey("PrestadorId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("MigrationTool.Usuario", "Usuario")
                        .WithMany()
                        .HasForeignKey("UsuarioId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Each Procedimento is required to belong to an Internacao, which exposes its
            // Procedimentos as a collection.
            modelBuilder.Entity("MigrationTool.Procedimento", b =>
                {
                    b.HasOne("MigrationTool.Internacao", "Internacao")
                        .WithMany("Procedimentos")
                        .HasForeignKey("InternacaoId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // SyncHistory rows belong to a Usuario and are deleted with it. Usuario has no
            // collection navigation back to them.
            modelBuilder.Entity("MigrationTool.SyncHistory", b =>
                {
                    b.HasOne("MigrationTool.Usuario", "Usuario")
                        .WithMany()
                        .HasForeignKey("UsuarioId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Deleting a Tabela deletes every TabelaValor in its Valores collection.
            modelBuilder.Entity("MigrationTool.TabelaValor", b =>
                {
                    b.HasOne("MigrationTool.Tabela", "Tabela")
                        .WithMany("Valores")
                        .HasForeignKey("TabelaId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
        }
    }
}
