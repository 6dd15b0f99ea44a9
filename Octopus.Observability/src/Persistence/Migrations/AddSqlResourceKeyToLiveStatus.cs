/*
 * Re-keys the Observability LiveResources table so that each live resource is identified by
 * application instance, machine and a new SqlResourceKey string instead of by its Guid Id. Up
 * empties the table and drops the old key. It then narrows several text columns to non-Unicode
 * varchar and MachineId to 50 characters, adds the key column, and builds a nonclustered composite
 * primary key plus a clustered index on instance and machine. Down undoes those steps and restores
 * the (ApplicationInstanceId, MachineId, Id) key. BuildTargetModel records the EF model as it
 * stands after Up, including the owned types that share the LiveResources table.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using NodaTime;
using Octopus.Observability.Models;

#nullable disable

namespace Octopus.Observability.Persistence.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ObservabilityDbContext))]
    [Migration("20241120042940_AddSqlResourceKeyToLiveStatus")]
    public class AddSqlResourceKeyToLiveStatus : Migration
    {

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Clean-up
            // Existing rows are discarded, as upgrade script 0496 does for the same change: they
            // would all share the empty key under the new primary key. Monitors report them again.
            migrationBuilder.Sql("TRUNCATE TABLE [Observability].[LiveResources]");
            // The old key must go before the alters, because SQL Server refuses to alter a column
            // that a key constraint depends on, and Id and MachineId are both in that key.
            migrationBuilder.DropPrimaryKey(name: "PK_LiveResources", schema: "Observability", table: "LiveResources");

            // Alter columns
            migrationBuilder.AlterColumn<string>(name: "Name", schema: "Observability", table: "LiveResources", type: "varchar(253)", unicode: false, maxLength: 253, nullable: false, oldClrType: typeof(string), oldType: "nvarchar(253)", oldMaxLength: 253);
            // Text columns move from nvarchar to varchar with the same 253-character limit. The
            // GroupVersionKind_ prefixed columns are the owned GroupVersionKind properties, which
            // BuildTargetModel maps into this same table.
            migrationBuilder.AlterColumn<string>(name: "KubernetesNamespace", schema: "Observability", table: "LiveResources", type: "varchar(253)", unicode: false, maxLength: 253, nullable: true, oldClrType: typeof(string), oldType: "nvarchar(253)", oldMaxLength: 253, oldNullable: true);
            migrationBuilder.AlterColumn<string>(name: "GroupVersionKind_Version", schema: "Observability", table: "LiveResources", type: "varchar(253)", unicode: false, maxLength: 253, nullable: false, oldClrType: typeof(string), oldType: "nvarchar(253)", oldMaxLength: 253);
            migrationBuilder.AlterColumn<string>(name: "GroupVersionKind_Kind", schema: "Observability", table: "LiveResources", type: "varchar(253)", unicode: false, maxLength: 253, nullable: false, oldClrType: typeof(string), oldType: "nvarchar(253)", oldMaxLength: 253);
            migrationBuilder.AlterColumn<string>(name: "GroupVersionKind_Group", schema: "Observability", table: "LiveResources", type: "varchar(253)", unicode: false, maxLength: 253, nullable: false, oldClrType: typeof(string), oldType: "nvarchar(253)", oldMaxLength: 253);
            // Id leaves the key and may now be null, which a primary key column could not be.
            migrationBuilder.AlterColumn<Guid>(name: "Id", schema: "Observability", table: "LiveResources", type: "uniqueidentifier", nullable: true, oldClrType: typeof(Guid), oldType: "uniqueidentifier");
            // MachineId narrows from 450 to 50 characters. Since the table was just truncated, no
            // stored value can fail the shorter limit, and in the new key it takes at most 100
            // bytes.
            migrationBuilder.AlterColumn<string>(name: "MachineId", schema: "Observability", table: "LiveResources", type: "nvarchar(50)", maxLength: 50, nullable: false, oldClrType: typeof(string), oldType: "nvarchar(450)");

            // Add new columns
            migrationBuilder.AddColumn<string>(name: "SqlResourceKey", schema: "Observability", table: "LiveResources", type: "varchar(1015)", unicode: false, maxLength: 1015, nullable: false, defaultValue: "");

            // Create new PK and Index
            migrationBuilder
                .AddPrimaryKey(name: "PK_LiveResources", schema: "Observability", table: "LiveResources", columns: ["ApplicationInstanceId", "MachineId", "SqlResourceKey"])
                .Annotation("SqlServer:Clustered", false);
            // The primary key above is explicitly nonclustered because its key can reach 16 + 100
            // + 1015 = 1131 bytes, over SQL Server's 900-byte limit for clustered keys
            // (nonclustered keys allow 1700). The clustered role goes to this non-unique index
            // instead, at most 16 + 100 = 116 bytes, so rows are ordered by instance and machine.
            migrationBuilder.CreateIndex(name: "IX_LiveResources_ApplicationInstanceId_MachineId",
                                         schema: "Observability",
                                         table: "LiveResources",
                                         columns: ["ApplicationInstanceId", "MachineId"])
                            .Annotation("SqlServer:Clustered", true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            //Delete new index and PK
            migrationBuilder.DropPrimaryKey(name: "PK_LiveResources", schema: "Observability", table: "LiveResources");
            // The key and index are dropped first because SqlResourceKey cannot be dropped while
            // the key uses it, and MachineId cannot be widened while either of them covers it.
            migrationBuilder.DropIndex(name: "IX_LiveResources_ApplicationInstanceId_MachineId", schema: "Observability", table: "LiveResources");

            // Delete new columns
            migrationBuilder.DropColumn(name: "SqlResourceKey", schema: "Observability", table: "LiveResources");

            // Alter columns
            migrationBuilder.AlterColumn<string>(name: "Name", schema: "Observability", table: "LiveResources", type: "nvarchar(253)", maxLength: 253, nullable: false, oldClrType: typeof(string), oldType: "varchar(253)", oldUnicode: false, oldMaxLength: 253);
            // Unlike Up, Down does not truncate, so existing rows are converted in place. Going
            // from varchar back to nvarchar widens the type and keeps every value.
            migrationBuilder.AlterColumn<string>(name: "KubernetesNamespace", schema: "Observability", table: "LiveResources", type: "nvarchar(253)", maxLength: 253, nullable: true, oldClrType: typeof(string), oldType: "varchar(253)", oldUnicode: false, oldMaxLength: 253, oldNullable: true);
            // Id must be non-null again before it rejoins the primary key below.
            migrationBuilder.AlterColumn<Guid>(name: "Id", schema: "Observability", table: "LiveResources", type: "uniqueidentifier", nullable: false, defaultValue: new Guid("00000000-0000-0000-0000-000000000000"), oldClrType: typeof(Guid), oldType: "uniqueidentifier", oldNullable: true);
            migrationBuilder.AlterColumn<string>(name: "GroupVersionKind_Version", schema: "Observability", table: "LiveResources", type: "nvarchar(253)", maxLength: 253, nullable: false, oldClrType: typeof(string), oldType: "varchar(253)", oldUnicode: false, oldMaxLength: 253);
            migrationBuilder.AlterColumn<string>(name: "GroupVersionKind_Kind", schema: "Observability", table: "LiveResources", type: "nvarchar(253)", maxLength: 253, nullable: false, oldClrType: typeof(string), oldType: "varchar(253)", oldUnicode: false, oldMaxLength: 253);
            migrationBuilder.AlterColumn<string>(name: "GroupVersionKind_Group", schema: "Observability", table: "LiveResources", type: "nvarchar(253)", maxLength: 253, nullable: false, oldClrType: typeof(string), oldType: "varchar(253)", oldUnicode: false, oldMaxLength: 253);
            // MachineId is widened last, after both objects that covered it are gone.
            migrationBuilder.AlterColumn<string>(name: "MachineId", schema: "Observability", table: "LiveResources", type: "nvarchar(450)", nullable: false, oldClrType: typeof(string), oldType: "nvarchar(50)", oldMaxLength: 50);

            // With no clustered annotation and the clustered index already dropped, SQL Server
            // creates this key as clustered, its default for primary keys.
            migrationBuilder.AddPrimaryKey(name: "PK_LiveResources", schema: "Observability", table: "LiveResources", columns: ["ApplicationInstanceId", "MachineId", "Id"]);
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasDefaultSchema("Observability")
                .HasAnnotation("ProductVersion", "8.0.10")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // Makes identity columns the default for generated numeric keys. Every key below is a
            // Guid or string, so no column here is affected.
            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            modelBuilder.Entity("Octopus.Observability.Models.ApplicationInstance", b =>
            {
                b.Property<Guid>("Id")
                    .HasColumnType("uniqueidentifier");

                // SQL Server sets rowversion on every insert and update. As a concurrency token it
                // is added to the WHERE clause of EF updates and deletes, so if another writer has
                // changed the row first, SaveChanges throws instead of overwriting that change.
                b.Property<byte[]>("DataVersion")
                      .IsConcurrencyToken()
                      .IsRequired()
                      .ValueGeneratedOnAddOrUpdate()
                      .HasColumnType("rowversion");

                b.Property<string>("EnvironmentId")
                    .IsRequired()
                    .HasColumnType("nvarchar(450)");

                b.Property<DateTimeOffset>("LastUpdated")
                    .HasColumnType("datetimeoffset");

                b.Property<string>("ProjectId")
                    .IsRequired()
                    .HasColumnType("nvarchar(450)");

                b.Property<string>("SpaceId")
                    .IsRequired()
                    .HasColumnType("nvarchar(450)");

                b.Property<int>("Status")
                    .HasColumnType("int");

                b.Property<string>("TenantId")
                    .HasColumnType("nvarchar(450)");

                b.HasKey("Id");

                // Unique per space, project, tenant and environment, but only for rows that have a
                // TenantId. Rows with a null TenantId fall outside the filtered index, so their
                // combinations may repeat.
                b.HasIndex(["SpaceId", "ProjectId", "TenantId", "EnvironmentId"])
                    .IsUnique()
                    .HasFilter("[TenantId] IS NOT NULL");

                b.ToTable("ApplicationInstances", "Observability");
            });

            modelBuilder.Entity("Octopus.Observability.Models.DesiredResource", b =>
            {
                b.Property<Guid>("Id")
                    .HasColumnType("uniqueidentifier");

                b.Property<Guid>("ApplicationInstanceId")
                    .HasColumnType("uniqueidentifier");

                // Same optimistic concurrency check as ApplicationInstance.DataVersion.
                b.Property<byte[]>("DataVersion")
                    .IsConcurrencyToken()
                    .IsRequired()
                    .ValueGeneratedOnAddOrUpdate()
                    .HasColumnType("rowversion");

                b.Property<string>("DeploymentId")
                    .IsRequired()
                    .HasMaxLength(50)
                    .HasColumnType("nvarchar(50)");

                b.Property<string>("KubernetesNamespace")
                    .HasMaxLength(253)
                    .HasColumnType("nvarchar(253)");

                b.Property<DateTimeOffset>("LastUpdated")
                    .HasColumnType("datetimeoffset");

                // DesiredResource keeps MachineId as nvarchar(max); the 50-character limit from Up
                // applies only to live resources.
                b.Property<string>("MachineId")
                    .IsRequired()
                    .HasColumnType("nvarchar(max)");

                b.Property<string>("Name")
                    .IsRequired()
                    .HasMaxLength(253)
                    .HasColumnType("nvarchar(253)");

                // Desired resources keep a single Guid key; only LiveResources was re-keyed.
                b.HasKey("Id");

                // Supports lookups by owning instance and the cascade delete configured below.
                b.HasIndex("ApplicationInstanceId");

                b.HasIndex("DeploymentId");

                b.ToTable("DesiredResources", "Observability");
            });

            // Key columns are declared first, in key order, and match the primary key Up creates.
            modelBuilder.Entity("Octopus.Observability.Models.LiveResource", b =>
            {
                b.Property<Guid>("ApplicationInstanceId")
                    .HasColumnType("uniqueidentifier");

                b.Property<string>("MachineId")
                    .HasMaxLength(50)
                    .HasColumnType("nvarchar(50)");

                // Third key part, up to 1015 non-Unicode characters. Up gave the column an
                // empty-string default only so that it could be added as NOT NULL.
                b.Property<string>("SqlResourceKey")
                    .HasMaxLength(1015)
                    .IsUnicode(false)
                    .HasColumnType("varchar(1015)");

                b.Property<byte[]>("DataVersion")
                    .IsConcurrencyToken()
                    .IsRequired()
                    .ValueGeneratedOnAddOrUpdate()
                    .HasColumnType("rowversion");

                // Id is now an ordinary nullable column outside the key, so nothing here makes it
                // unique or required.
                b.Property<Guid?>("Id")
                    .HasColumnType("uniqueidentifier");

                b.Property<string>("KubernetesNamespace")
                    .HasMaxLength(253)
                    .IsUnicode(false)
                    .HasColumnType("varchar(253)");

                b.Property<DateTimeOffset>("LastUpdated")
                    .HasColumnType("datetimeoffset");

                b.Property<string>("Name")
                    .IsRequired()
                    .HasMaxLength(253)
                    .IsUnicode(false)
                    .HasColumnType("varchar(253)");

                // Nullable, and no relationship is mapped for it in this model.
                b.Property<Guid?>("ParentResourceId")
                    .HasColumnType("uniqueidentifier");

                // Matches the nonclustered PK_LiveResources built in Up.
                b.HasKey("ApplicationInstanceId", "MachineId", "SqlResourceKey")
                    .IsClustered(false);

                // Matches IX_LiveResources_ApplicationInstanceId_MachineId, the clustered index
                // built in Up.
                b.HasIndex("ApplicationInstanceId", "MachineId")
                    .IsClustered();

                b.ToTable("LiveResources", "Observability");
            });

            // A second Entity call for the same type name adds relationships and owned types to
            // the entity configured above rather than creating another one.
            modelBuilder.Entity("Octopus.Observability.Models.DesiredResource", b =>
            {
                // Required foreign key with cascade, so deleting an ApplicationInstance also
                // deletes its desired resources.
                b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                    .WithMany("DesiredResources")
                    .HasForeignKey("ApplicationInstanceId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // GroupVersionKind is stored in the DesiredResources row itself. Its key
                // DesiredResourceId is the owner's Id, and unlike the live copy it stays nvarchar.
                b.OwnsOne("Octopus.Observability.Models.GroupVersionKind", "GroupVersionKind", b1 =>
                {
                    b1.Property<Guid>("DesiredResourceId")
                        .HasColumnType("uniqueidentifier");

                    b1.Property<string>("Group")
                        .IsRequired()
                        .HasMaxLength(253)
                        .HasColumnType("nvarchar(253)");

                    b1.Property<string>("Kind")
                        .IsRequired()
                        .HasMaxLength(253)
                        .HasColumnType("nvarchar(253)");

                    b1.Property<string>("Version")
                        .IsRequired()
                        .HasMaxLength(253)
                        .HasColumnType("nvarchar(253)");

                    b1.HasKey("DesiredResourceId");

                    b1.ToTable("DesiredResources", "Observability");

                    b1.WithOwner()
                        .HasForeignKey("DesiredResourceId");
                });

                // Required, so every DesiredResource row must hold a GroupVersionKind.
                b.Navigation("GroupVersionKind")
                    .IsRequired();
            });

            modelBuilder.Entity("Octopus.Observability.Models.LiveResource", b =>
            {
                // Deleting an ApplicationInstance likewise deletes its live resources.
                b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                    .WithMany("LiveResources")
                    .HasForeignKey("ApplicationInstanceId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

                // This owned type is split into the LiveResources table. Its key copies the
                // owner's three-part key, which is why Up had to alter the prefixed
                // GroupVersionKind columns as well.
                b.OwnsOne("Octopus.Observability.Models.GroupVersionKind", "GroupVersionKind", b1 =>
                {
                    b1.Property<Guid>("LiveResourceApplicationInstanceId")
                        .HasColumnType("uniqueidentifier");

                    // The key copies must have the same column types as the owner's key
                    // (nvarchar(50), varchar(1015)). Any change to those types has to be repeated
                    // in all three owned types.
                    b1.Property<string>("LiveResourceMachineId")
                        .HasColumnType("nvarchar(50)");

                    b1.Property<string>("LiveResourceSqlResourceKey")
                        .HasColumnType("varchar(1015)");

                    // These are varchar here, matching the AlterColumn calls in Up, while
                    // DesiredResource keeps nvarchar for the same properties.
                    b1.Property<string>("Group")
                        .IsRequired()
                        .HasMaxLength(253)
                        .IsUnicode(false)
                        .HasColumnType("varchar(253)");

                    b1.Property<string>("Kind")
                        .IsRequired()
                        .HasMaxLength(253)
                        .IsUnicode(false)
                        .HasColumnType("varchar(253)");

                    b1.Property<string>("Version")
                        .IsRequired()
                        .HasMaxLength(253)
                        .IsUnicode(false)
                        .HasColumnType("varchar(253)");

                    // The shared composite key ties each owned part to exactly one LiveResource
                    // row.
                    b1.HasKey("LiveResourceApplicationInstanceId", "LiveResourceMachineId", "LiveResourceSqlResourceKey");

                    b1.ToTable("LiveResources", "Observability");

                    // The foreign key is the same three columns as the key, so the owned part and
                    // its owner are the same row.
                    b1.WithOwner()
                        .HasForeignKey("LiveResourceApplicationInstanceId", "LiveResourceMachineId", "LiveResourceSqlResourceKey");
                });

                // Status is also stored in the LiveResources row: a free-text Message and an int
                // code.
                b.OwnsOne("Octopus.Observability.Models.ResourceStatus", "Status", b1 =>
                {
                    b1.Property<Guid>("LiveResourceApplicationInstanceId")
                        .HasColumnType("uniqueidentifier");

                    b1.Property<string>("LiveResourceMachineId")
                        .HasColumnType("nvarchar(50)");

                    b1.Property<string>("LiveResourceSqlResourceKey")
                        .HasColumnType("varchar(1015)");

                    // nvarchar(max), so the Unicode narrowing in Up does not touch status
                    // messages.
                    b1.Property<string>("Message")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b1.Property<int>("StatusCode")
                        .HasColumnType("int");

                    b1.HasKey("LiveResourceApplicationInstanceId", "LiveResourceMachineId", "LiveResourceSqlResourceKey");

                    b1.ToTable("LiveResources", "Observability");

                    b1.WithOwner()
                        .HasForeignKey("LiveResourceApplicationInstanceId", "LiveResourceMachineId", "LiveResourceSqlResourceKey");
                });

                // SyncStatus follows the same pattern as Status, with its own message and int
                // code.
                b.OwnsOne("Octopus.Observability.Models.SyncStatus", "SyncStatus", b1 =>
                {
                    b1.Property<Guid>("LiveResourceApplicationInstanceId")
                        .HasColumnType("uniqueidentifier");

                    b1.Property<string>("LiveResourceMachineId")
                        .HasColumnType("nvarchar(50)");

                    b1.Property<string>("LiveResourceSqlResourceKey")
                        .HasColumnType("varchar(1015)");

                    b1.Property<string>("Message")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // Stored as int, like StatusCode in Status.
                    b1.Property<int>("SyncStatusCode")
                        .HasColumnType("int");

                    b1.HasKey("LiveResourceApplicationInstanceId", "LiveResourceMachineId", "LiveResourceSqlResourceKey");

                    b1.ToTable("LiveResources", "Observability");

                    b1.WithOwner()
                        .HasForeignKey("LiveResourceApplicationInstanceId", "LiveResourceMachineId", "LiveResourceSqlResourceKey");
                });

                // Every LiveResource must carry a GroupVersionKind, a Status and a SyncStatus;
                // none of them may be absent.
                b.Navigation("GroupVersionKind")
                    .IsRequired();

                b.Navigation("Status")
                    .IsRequired();

                b.Navigation("SyncStatus")
                    .IsRequired();
            });

            // These collections are the other ends of the WithMany calls above.
            // ApplicationInstance holds no foreign key of its own, so children point to their
            // instance through ApplicationInstanceId.
            modelBuilder.Entity("Octopus.Observability.Models.ApplicationInstance", b =>
            {
                b.Navigation("DesiredResources");

                b.Navigation("LiveResources");
            });
#pragma warning restore 612, 618
        }
    }
}
