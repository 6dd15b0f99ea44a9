/*
 * Replaces the single LiveResources table with two tables in the Observability schema. One table
 * has a row per applied desired resource, and the other has a row per child resource under an
 * application instance and machine. Up drops the old table, creates both new tables and then adds
 * their indexes. Down drops the new tables and rebuilds LiveResources with its earlier columns,
 * key and index. Neither direction copies rows between the old and new tables, so each switch
 * starts from empty tables.
 */
#nullable disable

using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Octopus.Observability.Persistence;

namespace Octopus.Observability.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class SplitObservabilityLiveResourcesInTwo : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the table removes its rows, and nothing below refills them.
            migrationBuilder.DropTable(
                name: "LiveResources",
                schema: "Observability");

            // One table holds every applied subtype (table-per-hierarchy), told apart by
            // AppliedKubernetesMonitoredResourceType: 0 for unknown, 1 for missing and 2 for
            // present rows, as set in the designer model. Name, KubernetesNamespace and the
            // GroupVersionKind columns are nullable because unknown rows leave them empty, even
            // though the known subtypes require Name and GroupVersionKind. Id is nullable because
            // only present rows carry one. DataVersion is a rowversion the server sets on each
            // insert and update, used as the concurrency token.
            migrationBuilder.CreateTable(
                name: "AppliedKubernetesMonitoredResources",
                schema: "Observability",
                columns: table => new
                {
                    DesiredResourceId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ApplicationInstanceId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    MachineId = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    Status_StatusCode = table.Column<int>(type: "int", nullable: false),
                    Status_Message = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    SyncStatus_SyncStatusCode = table.Column<int>(type: "int", nullable: false),
                    SyncStatus_Message = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    LastUpdated = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: false),
                    DataVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: false),
                    AppliedKubernetesMonitoredResourceType = table.Column<int>(type: "int", nullable: false),
                    Name = table.Column<string>(type: "varchar(253)", unicode: false, maxLength: 253, nullable: true),
                    KubernetesNamespace = table.Column<string>(type: "varchar(253)", unicode: false, maxLength: 253, nullable: true),
                    GroupVersionKind_Group = table.Column<string>(type: "varchar(253)", unicode: false, maxLength: 253, nullable: true),
                    GroupVersionKind_Kind = table.Column<string>(type: "varchar(253)", unicode: false, maxLength: 253, nullable: true),
                    GroupVersionKind_Version = table.Column<string>(type: "varchar(253)", unicode: false, maxLength: 253, nullable: true),
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: true)
                },
                constraints: table =>
                {
                    // The key is DesiredResourceId alone, and the same column is the foreign key
                    // to DesiredResources below, so each desired resource has at most one applied
                    // row.
                    table.PrimaryKey("PK_AppliedKubernetesMonitoredResources", x => x.DesiredResourceId);
                    // Restrict means SQL Server refuses to delete an application instance while
                    // any applied row still points at it, unlike the cascade LiveResources used;
                    // these rows have to be removed first.
                    table.ForeignKey(
                        name: "FK_AppliedKubernetesMonitoredResources_ApplicationInstances_ApplicationInstanceId",
                        column: x => x.ApplicationInstanceId,
                        principalSchema: "Observability",
                        principalTable: "ApplicationInstances",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Also Restrict, so deleting a desired resource that has an applied row fails,
                    // and the model's cascade from ApplicationInstances to DesiredResources is
                    // blocked whenever such rows exist.
                    table.ForeignKey(
                        name: "FK_AppliedKubernetesMonitoredResources_DesiredResources_DesiredResourceId",
                        column: x => x.DesiredResourceId,
                        principalSchema: "Observability",
                        principalTable: "DesiredResources",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // Has the LiveResources columns without the SyncStatus pair, and Id is required here
            // where LiveResources allowed null.
            migrationBuilder.CreateTable(
                name: "ChildKubernetesMonitoredResources",
                schema: "Observability",
                columns: table => new
                {
                    ApplicationInstanceId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    MachineId = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    SqlResourceKey = table.Column<string>(type: "varchar(1015)", unicode: false, maxLength: 1015, nullable: false),
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Status_StatusCode = table.Column<int>(type: "int", nullable: false),
                    Status_Message = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Name = table.Column<string>(type: "varchar(253)", unicode: false, maxLength: 253, nullable: false),
                    KubernetesNamespace = table.Column<string>(type: "varchar(253)", unicode: false, maxLength: 253, nullable: true),
                    GroupVersionKind_Group = table.Column<string>(type: "varchar(253)", unicode: false, maxLength: 253, nullable: false),
                    GroupVersionKind_Kind = table.Column<string>(type: "varchar(253)", unicode: false, maxLength: 253, nullable: false),
                    GroupVersionKind_Version = table.Column<string>(type: "varchar(253)", unicode: false, maxLength: 253, nullable: false),
                    ParentResourceId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    LastUpdated = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: false),
                    DataVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: false)
                },
                constraints: table =>
                {
                    // The key is nonclustered. Its widest value is 16 + 100 + 1015 = 1131 bytes (a
                    // uniqueidentifier, nvarchar(50) at two bytes per character, and
                    // varchar(1015)), which is above SQL Server's 900-byte limit for clustered
                    // keys. It also leaves the table's single clustered index for the narrower
                    // index created at the end of Up.
                    table.PrimaryKey("PK_ChildKubernetesMonitoredResources", x => new { x.ApplicationInstanceId, x.MachineId, x.SqlResourceKey })
                        .Annotation("SqlServer:Clustered", false);
                    // Restrict again: child rows must be deleted before their application instance
                    // can be.
                    table.ForeignKey(
                        name: "FK_ChildKubernetesMonitoredResources_ApplicationInstances_ApplicationInstanceId",
                        column: x => x.ApplicationInstanceId,
                        principalSchema: "Observability",
                        principalTable: "ApplicationInstances",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });

            // DesiredResourceId is the clustered primary key, so without this index, finding or
            // checking rows by application instance would mean scanning the table.
            migrationBuilder.CreateIndex(
                name: "IX_AppliedKubernetesMonitoredResources_ApplicationInstanceId",
                schema: "Observability",
                table: "AppliedKubernetesMonitoredResources",
                column: "ApplicationInstanceId");

            // Clustering on ApplicationInstanceId and MachineId stores the rows for one instance
            // and machine next to each other. With ApplicationInstanceId as its leading column,
            // the same index serves the foreign-key lookup, so no separate index is created for
            // it.
            migrationBuilder.CreateIndex(
                name: "IX_ChildKubernetesMonitoredResources_ApplicationInstanceId_MachineId",
                schema: "Observability",
                table: "ChildKubernetesMonitoredResources",
                columns: new[] { "ApplicationInstanceId", "MachineId" })
                .Annotation("SqlServer:Clustered", true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops both new tables and their rows; no foreign key links the two, so their
            // drop order does not matter.
            migrationBuilder.DropTable(
                name: "AppliedKubernetesMonitoredResources",
                schema: "Observability");

            migrationBuilder.DropTable(
                name: "ChildKubernetesMonitoredResources",
                schema: "Observability");

            // Rebuilt empty with the shape it had before Up: SyncStatus columns present and Id
            // nullable.
            migrationBuilder.CreateTable(
                name: "LiveResources",
                schema: "Observability",
                columns: table => new
                {
                    ApplicationInstanceId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    MachineId = table.Column<string>(type: "nvarchar(50)", maxLength: 50, nullable: false),
                    SqlResourceKey = table.Column<string>(type: "varchar(1015)", unicode: false, maxLength: 1015, nullable: false),
                    DataVersion = table.Column<byte[]>(type: "rowversion", rowVersion: true, nullable: false),
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    KubernetesNamespace = table.Column<string>(type: "varchar(253)", unicode: false, maxLength: 253, nullable: true),
                    LastUpdated = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: false),
                    Name = table.Column<string>(type: "varchar(253)", unicode: false, maxLength: 253, nullable: false),
                    ParentResourceId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    GroupVersionKind_Group = table.Column<string>(type: "varchar(253)", unicode: false, maxLength: 253, nullable: false),
                    GroupVersionKind_Kind = table.Column<string>(type: "varchar(253)", unicode: false, maxLength: 253, nullable: false),
                    GroupVersionKind_Version = table.Column<string>(type: "varchar(253)", unicode: false, maxLength: 253, nullable: false),
                    Status_Message = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Status_StatusCode = table.Column<int>(type: "int", nullable: false),
                    SyncStatus_Message = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    SyncStatus_SyncStatusCode = table.Column<int>(type: "int", nullable: false)
                },
                constraints: table =>
                {
                    // This is the same nonclustered composite key as
                    // ChildKubernetesMonitoredResources, for the same key-width reason.
                    table.PrimaryKey("PK_LiveResources", x => new { x.ApplicationInstanceId, x.MachineId, x.SqlResourceKey })
                        .Annotation("SqlServer:Clustered", false);
                    // After Down, this cascade means deleting an application instance again
                    // deletes its LiveResources rows.
                    table.ForeignKey(
                        name: "FK_LiveResources_ApplicationInstances_ApplicationInstanceId",
                        column: x => x.ApplicationInstanceId,
                        principalSchema: "Observability",
                        principalTable: "ApplicationInstances",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Restores the clustered index on the instance and machine pair that the nonclustered
            // key leaves room for.
            migrationBuilder.CreateIndex(
                name: "IX_LiveResources_ApplicationInstanceId_MachineId",
                schema: "Observability",
                table: "LiveResources",
                columns: new[] { "ApplicationInstanceId", "MachineId" })
                .Annotation("SqlServer:Clustered", true);
        }
    }
}
