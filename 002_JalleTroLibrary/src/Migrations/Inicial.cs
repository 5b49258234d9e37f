/*
 * Builds the app's first local SQLite schema through Entity Framework Core migrations: twelve
 * tables with integer autoincrement keys (Parameters is keyed by its text Key instead), the nine
 * foreign keys between them, and an index on each foreign-key column. Up creates each referenced
 * table before any table that points to it. Down drops the tables in the reverse dependency order,
 * so no table is created before its parent or dropped before its children. Every foreign key
 * cascades on delete, so removing one parent row can clear a whole chain of child rows.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using JalleTro.Library.Data;

namespace JalleTro.Library.Migrations
{
    // The base tables, as they stood before 20171228015154_Operadora.
    [DbContext(typeof(QRContext))]
    [Migration("20171227000000_Inicial")]
    public class Inicial : Migration
    {
        /// <summary>
        /// Entity Framework runs this once on a database that has not yet applied this migration.
        /// The attributes above bind it to QRContext and give it the id that places it ahead of
        /// later migrations.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Beneficiarios rows are parents of Internacoes. DataNascimento and SexoId are
            // required columns. DataValidadeCarteira is the only nullable date, and every text
            // column here accepts null.
            migrationBuilder.CreateTable(
                name: "Beneficiarios",
                columns: table => new
                {
                    BeneficiarioId = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CPF = table.Column<string>(nullable: true),
                    DataNascimento = table.Column<DateTime>(nullable: false),
                    DataValidadeCarteira = table.Column<DateTime>(nullable: true),
                    Nome = table.Column<string>(nullable: true),
                    NumeroCarteira = table.Column<string>(nullable: true),
                    SexoId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Beneficiarios", x => x.BeneficiarioId);
                });

            // RemoteId here is a 32-bit int, unlike the 64-bit RemoteId columns of Internacoes,
            // TabelaValores and Procedimentos. A remote id of 3,000,000,000 fits those columns but
            // overflows this one.
            migrationBuilder.CreateTable(
                name: "Modelos",
                columns: table => new
                {
                    ModeloId = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Descricao = table.Column<string>(nullable: true),
                    Json = table.Column<string>(nullable: true),
                    RemoteId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Modelos", x => x.ModeloId);
                });

            // A key-value store keyed by the text Key itself, with no autoincrement column.
            // Inserting a second row with an existing Key violates the primary key, and Key cannot
            // be null while Value can.
            migrationBuilder.CreateTable(
                name: "Parameters",
                columns: table => new
                {
                    Key = table.Column<string>(nullable: false),
                    Value = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Parameters", x => x.Key);
                });

            // Id is a nullable text column separate from the integer PrestadorId key. The foreign
            // key in Internacoes points at PrestadorId, not at Id.
            migrationBuilder.CreateTable(
                name: "Prestadores",
                columns: table => new
                {
                    PrestadorId = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Id = table.Column<string>(nullable: true),
                    RazaoSocial = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Prestadores", x => x.PrestadorId);
                });

            // Parent of TabelaValores, so deleting a Tabelas row cascades to all of its values.
            migrationBuilder.CreateTable(
                name: "Tabelas",
                columns: table => new
                {
                    TabelaId = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Nome = table.Column<string>(nullable: true),
                    NomeReferencia = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Tabelas", x => x.TabelaId);
                });

            // Usuario is referenced with cascade by both Internacoes and SyncHistory. Deleting a
            // user therefore deletes their Internacoes and SyncHistory rows, and through
            // Internacoes their Documentos, Procedimentos and AuditoriaDados. DataValidadeToken is
            // required, while Token may be null.
            migrationBuilder.CreateTable(
                name: "Usuario",
                columns: table => new
                {
                    UsuarioId = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    DataValidadeToken = table.Column<DateTime>(nullable: false),
                    Funcao = table.Column<string>(nullable: true),
                    Nome = table.Column<string>(nullable: true),
                    RemoteUsuarioId = table.Column<int>(nullable: false),
                    Token = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Usuario", x => x.UsuarioId);
                });

            // The central table. An insert needs existing Beneficiarios, Prestadores and Usuario
            // rows for its three required foreign keys, and this table is in turn the parent of
            // Documentos and Procedimentos. DataAlta and DataInternacao are both NOT NULL, so
            // every row must carry a value for each.
            migrationBuilder.CreateTable(
                name: "Internacoes",
                columns: table => new
                {
                    InternacaoId = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    BeneficiarioId = table.Column<int>(nullable: false),
                    CaraterAtendimento = table.Column<int>(nullable: false),
                    DataAlta = table.Column<DateTime>(nullable: false),
                    DataInternacao = table.Column<DateTime>(nullable: false),
                    DiagnosticoPrincipal = table.Column<string>(nullable: true),
                    NumeroGuia = table.Column<string>(nullable: true),
                    OperadoraRegistroANS = table.Column<string>(nullable: true),
                    PrestadorId = table.Column<int>(nullable: false),
                    QuantidadeDiariasAutorizadas = table.Column<int>(nullable: false),
                    RemoteId = table.Column<long>(nullable: false),
                    Status = table.Column<int>(nullable: false),
                    StatusInternacao = table.Column<string>(nullable: true),
                    TipoAcomodacaoAutorizada = table.Column<int>(nullable: false),
                    TipoInternacao = table.Column<int>(nullable: false),
                    UsuarioId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Internacoes", x => x.InternacaoId);
                    // Because each of these three keys cascades, deleting a Beneficiarios or
                    // Prestadores row also removes its Internacoes and, through the later foreign
                    // keys, their Documentos, Procedimentos and AuditoriaDados rows.
                    table.ForeignKey("FK_Internacoes_Beneficiarios_BeneficiarioId", x => x.BeneficiarioId, "Beneficiarios", "BeneficiarioId", onDelete: ReferentialAction.Cascade);
                    table.ForeignKey("FK_Internacoes_Prestadores_PrestadorId", x => x.PrestadorId, "Prestadores", "PrestadorId", onDelete: ReferentialAction.Cascade);
                    table.ForeignKey("FK_Internacoes_Usuario_UsuarioId", x => x.UsuarioId, "Usuario", "UsuarioId", onDelete: ReferentialAction.Cascade);
                });

            // Each row records a Date against a required UsuarioId.
            migrationBuilder.CreateTable(
                name: "SyncHistory",
                columns: table => new
                {
                    SyncHistoryId = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Date = table.Column<DateTime>(nullable: false),
                    UsuarioId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SyncHistory", x => x.SyncHistoryId);
                    table.ForeignKey("FK_SyncHistory_Usuario_UsuarioId", x => x.UsuarioId, "Usuario", "UsuarioId", onDelete: ReferentialAction.Cascade);
                });

            // Values belonging to one Tabelas row, joined by TabelaId. Valor is nullable text and
            // RemoteId is a 64-bit long.
            migrationBuilder.CreateTable(
                name: "TabelaValores",
                columns: table => new
                {
                    TabelaValorId = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    RemoteId = table.Column<long>(nullable: false),
                    TabelaId = table.Column<int>(nullable: false),
                    Valor = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TabelaValores", x => x.TabelaValorId);
                    table.ForeignKey("FK_TabelaValores_Tabelas_TabelaId", x => x.TabelaId, "Tabelas", "TabelaId", onDelete: ReferentialAction.Cascade);
                });

            // Each document joins one Internacoes row to one Modelos row. Since both keys cascade,
            // deleting either parent deletes the document and, below it, its AuditoriaDados rows.
            migrationBuilder.CreateTable(
                name: "Documentos",
                columns: table => new
                {
                    DocumentoId = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Data = table.Column<DateTime>(nullable: false),
                    InternacaoId = table.Column<int>(nullable: false),
                    ModeloId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Documentos", x => x.DocumentoId);
                    table.ForeignKey("FK_Documentos_Internacoes_InternacaoId", x => x.InternacaoId, "Internacoes", "InternacaoId", onDelete: ReferentialAction.Cascade);
                    table.ForeignKey("FK_Documentos_Modelos_ModeloId", x => x.ModeloId, "Modelos", "ModeloId", onDelete: ReferentialAction.Cascade);
                });

            // Excluido is a required boolean column. CodigoProcedimento is a 64-bit number, while
            // CodigoTabela is nullable text.
            migrationBuilder.CreateTable(
                name: "Procedimentos",
                columns: table => new
                {
                    ProcedimentoId = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CodigoProcedimento = table.Column<long>(nullable: false),
                    CodigoTabela = table.Column<string>(nullable: true),
                    Descricao = table.Column<string>(nullable: true),
                    Excluido = table.Column<bool>(nullable: false),
                    InternacaoId = table.Column<int>(nullable: false),
                    QuantidadeAutorizada = table.Column<int>(nullable: false),
                    RemoteId = table.Column<long>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Procedimentos", x => x.ProcedimentoId);
                    table.ForeignKey("FK_Procedimentos_Internacoes_InternacaoId", x => x.InternacaoId, "Internacoes", "InternacaoId", onDelete: ReferentialAction.Cascade);
                });

            // Leaf of the cascade chain: Variavel and Valor text pairs owned by one Documentos
            // row. No other table references them, which is why this table is created last and
            // dropped first.
            migrationBuilder.CreateTable(
                name: "AuditoriaDados",
                columns: table => new
                {
                    AuditoriaDadoId = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    DocumentoId = table.Column<int>(nullable: false),
                    Valor = table.Column<string>(nullable: true),
                    Variavel = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AuditoriaDados", x => x.AuditoriaDadoId);
                    table.ForeignKey("FK_AuditoriaDados_Documentos_DocumentoId", x => x.DocumentoId, "Documentos", "DocumentoId", onDelete: ReferentialAction.Cascade);
                });

            // Non-unique indexes on all nine foreign-key columns, created only after every table
            // exists. They speed lookups by parent id and still allow many children per parent.
            migrationBuilder.CreateIndex("IX_AuditoriaDados_DocumentoId", "AuditoriaDados", "DocumentoId");
            migrationBuilder.CreateIndex("IX_Documentos_InternacaoId", "Documentos", "InternacaoId");
            migrationBuilder.CreateIndex("IX_Documentos_ModeloId", "Documentos", "ModeloId");
            migrationBuilder.CreateIndex("IX_Internacoes_BeneficiarioId", "Internacoes", "BeneficiarioId");
            migrationBuilder.CreateIndex("IX_Internacoes_PrestadorId", "Internacoes", "PrestadorId");
            migrationBuilder.CreateIndex("IX_Internacoes_UsuarioId", "Internacoes", "UsuarioId");
            migrationBuilder.CreateIndex("IX_Procedimentos_InternacaoId", "Procedimentos", "InternacaoId");
            migrationBuilder.CreateIndex("IX_SyncHistory_UsuarioId", "SyncHistory", "UsuarioId");
            migrationBuilder.CreateIndex("IX_TabelaValores_TabelaId", "TabelaValores", "TabelaId");
        }

        /// <summary>
        /// Undoes Up by dropping tables only; in SQLite, dropping a table also drops its indexes.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The order matters: each child is listed before every table it references.
            // AuditoriaDados comes before Documentos, Documentos before Internacoes and Modelos,
            // TabelaValores before Tabelas, and Internacoes before Usuario, Prestadores and
            // Beneficiarios. Reordering would drop a parent while other tables still refer to it.
            foreach (var table in new[] { "AuditoriaDados", "Procedimentos", "Documentos", "TabelaValores", "SyncHistory", "Internacoes", "Usuario", "Tabelas", "Prestadores", "Parameters", "Modelos", "Beneficiarios" })
            {
                migrationBuilder.DropTable(name: table);
            }
        }
    }
}
