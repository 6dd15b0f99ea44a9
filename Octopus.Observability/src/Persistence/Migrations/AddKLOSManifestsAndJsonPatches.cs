/*
 * Adds nullable Guid reference columns to the two monitored-resource tables and creates two
 * Guid-keyed tables of binary blobs, one for manifests and one for JSON patches. Down removes the
 * tables first, then the columns. Each new table has a rowversion DataVersion column that SQL
 * Server sets on every insert and update, and the model uses it as a concurrency token. The new
 * columns are nullable, so existing rows simply get NULL and need no backfill.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Octopus.Observability.Persistence.Migrations
{
    public partial class AddKLOSManifestsAndJsonPatches : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Child rows get only a manifest reference, not a patch reference.
            migrationBuilder.AddColumn<Guid>(
                name: "ManifestId",
                schema: "Observability",
                table: "ChildKubernetesMonitoredResources",
                type: "uniqueidentifier",
                nullable: true);

            // In the model these two columns belong to the Present subtype. The table is shared by
            // every discriminator value (Unknown, Missing, Present), so the columns must be
            // nullable for rows of the other types.
            migrationBuilder.AddColumn<Guid>(
                name: "JsonPatchId",
                schema: "Observability",
                table: "AppliedKubernetesMonitoredResources",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "ManifestId",
                schema: "Observability",
                table: "AppliedKubernetesMonitoredResources",
                type: "uniqueidentifier",
                nullable: true);

            // Patch content is stored as opaque varbinary(max) bytes and is not interpreted by the
            // database.
            migrationBuilder.CreateTable(
                name: "KubernetesJsonPatches",
                schema: "Observability",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    JsonPatch = table.Column<byte[]>(type: "varbinary(max)", nullable: false),
                    DataVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_KubernetesJsonPatches", x => x.Id));

            migrationBuilder.CreateTable(
                name: "KubernetesManifests",
                schema: "Observability",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Manifest = table.Column<byte[]>(type: "varbinary(max)", nullable: false),
                    DataVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_KubernetesManifests", x => x.Id));
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these tables discards every stored manifest and patch, so rolling back
            // loses that data.
            migrationBuilder.DropTable(
                name: "KubernetesJsonPatches",
                schema: "Observability");

            migrationBuilder.DropTable(
                name: "KubernetesManifests",
                schema: "Observability");

            migrationBuilder.DropColumn(
                name: "ManifestId",
                schema: "Observability",
                table: "ChildKubernetesMonitoredResources");

            migrationBuilder.DropColumn(
                name: "JsonPatchId",
                schema: "Observability",
                table: "AppliedKubernetesMonitoredResources");

            migrationBuilder.DropColumn(
                name: "ManifestId",
                schema: "Observability",
                table: "AppliedKubernetesMonitoredResources");
        }
    }
}
