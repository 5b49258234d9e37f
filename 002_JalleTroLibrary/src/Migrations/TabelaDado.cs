/*
 * Adds a nullable text column Descricao to TabelaValores when applied and drops it on rollback, so
 * Up and Down must stay exact mirrors.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace JalleTro.Library.Migrations
{
    public partial class TabelaDado : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "Descricao",
                table: "TabelaValores",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every description stored since Up ran.
            migrationBuilder.DropColumn(
                name: "Descricao",
                table: "TabelaValores");
        }
    }
}
