/*
 * Adds the LiveResources columns that hold the owned SyncStatus values, message and code, which
 * the model stores in the same table. Down removes them.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Octopus.Observability.Persistence.Migrations
{
    public partial class _20241104AddSyncStatus : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Non-nullable, so existing rows need a default; they get an empty message.
            migrationBuilder.AddColumn<string>(
                name: "SyncStatus_Message",
                schema: "Observability",
                table: "LiveResources",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "");

            // Existing rows get code 0 until a value is written.
            migrationBuilder.AddColumn<int>(
                name: "SyncStatus_SyncStatusCode",
                schema: "Observability",
                table: "LiveResources",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any sync status already stored.
            migrationBuilder.DropColumn(
                name: "SyncStatus_Message",
                schema: "Observability",
                table: "LiveResources");

            migrationBuilder.DropColumn(
                name: "SyncStatus_SyncStatusCode",
                schema: "Observability",
                table: "LiveResources");
        }
    }
}
