/*
 * Creates the Operadoras table with a SQLite autoincrement integer key and two nullable text
 * columns, and drops it on rollback. The snapshot in BuildTargetModel already describes Operadora
 * with these same three properties.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace JalleTro.Library.Migrations
{
    public partial class Operadora : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "Operadoras",
                columns: table => new
                {
                    OperadoraId = table.Column<int>(nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Descricao = table.Column<string>(nullable: true),
                    NumeroAns = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Operadoras", x => x.OperadoraId);
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rows in Operadoras are lost on rollback. No entity in the snapshot has a foreign key
            // to Operadora, so nothing blocks the drop.
            migrationBuilder.DropTable(
                name: "Operadoras");
        }
    }
}
