/*
 * Updates the Observability schema for the ObservabilityDbContext in one migration step. Up drops
 * the integer Status column from ApplicationInstances and tightens five DesiredResources string
 * columns. Name, KubernetesNamespace and the three GroupVersionKind columns become non-Unicode
 * varchar(253), and MachineId shrinks from nvarchar(max) to nvarchar(50). Down undoes each column
 * change and then re-adds Status. BuildTargetModel describes the complete model as it stands after
 * Up, covering ApplicationInstance, DesiredResource, LiveResource and their owned types.
 */
#pragma warning disable SQLS1001

using Microsoft.EntityFrameworkCore.Migrations;
using Octopus.Observability.Models;
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Octopus.Observability.Persistence.Migrations
{
    /// <summary>
    /// Binds the migration to ObservabilityDbContext, so the migration tools apply it only for that
    /// context. The id in the Migration attribute is the key EF records in its migrations history
    /// table and sorts by when ordering migrations.
    /// </summary>
    [DbContext(typeof(ObservabilityDbContext))]
    [Migration("20241122040710_RemoveApplicationInstanceStatus")]
    public class RemoveApplicationInstanceStatus : Migration
    {
        /// <summary>
        /// Each call below becomes one schema operation. Values held in ApplicationInstances.Status
        /// are discarded by the drop, and Down cannot bring them back.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only the table-level Status column is removed. LiveResources keeps its own
            // per-resource status in the owned Status_Message and Status_StatusCode columns
            // configured further down.
            migrationBuilder.DropColumn(
                name: "Status",
                table: "ApplicationInstances",
                schema: "Observability");

            // The length stays 253 and the column stays non-null, so the only change is from
            // two-byte nvarchar to single-byte varchar storage. Existing text is converted to the
            // column collation's code page, so characters outside that code page will not come
            // back unchanged through Down.
            migrationBuilder.AlterColumn<string>(
                name: "Name",
                table: "DesiredResources",
                type: "varchar(253)",
                unicode: false,
                maxLength: 253,
                schema: "Observability",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(253)",
                oldMaxLength: 253);

            // No oldMaxLength is given because the old type was unbounded. SQL Server refuses this
            // ALTER if any existing MachineId is longer than 50 characters, so such rows would
            // make the whole migration fail rather than truncate.
            migrationBuilder.AlterColumn<string>(
                name: "MachineId",
                table: "DesiredResources",
                type: "nvarchar(50)",
                maxLength: 50,
                schema: "Observability",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)");

            // KubernetesNamespace is the only one of these columns that stays nullable.
            // oldNullable: true records that it already was, so nullability does not change; only
            // the encoding does.
            migrationBuilder.AlterColumn<string>(
                name: "KubernetesNamespace",
                table: "DesiredResources",
                type: "varchar(253)",
                unicode: false,
                maxLength: 253,
                schema: "Observability",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "nvarchar(253)",
                oldMaxLength: 253,
                oldNullable: true);

            // The GroupVersionKind_ columns belong to the owned GroupVersionKind type stored
            // inside the DesiredResources table. EF names them navigation_property, which is why
            // these names must match the owned mapping in BuildTargetModel.
            migrationBuilder.AlterColumn<string>(
                name: "GroupVersionKind_Version",
                table: "DesiredResources",
                type: "varchar(253)",
                unicode: false,
                maxLength: 253,
                schema: "Observability",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(253)",
                oldMaxLength: 253);

            migrationBuilder.AlterColumn<string>(
                name: "GroupVersionKind_Kind",
                table: "DesiredResources",
                type: "varchar(253)",
                unicode: false,
                maxLength: 253,
                schema: "Observability",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(253)",
                oldMaxLength: 253);

            migrationBuilder.AlterColumn<string>(
                name: "GroupVersionKind_Group",
                table: "DesiredResources",
                type: "varchar(253)",
                unicode: false,
                maxLength: 253,
                schema: "Observability",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(253)",
                oldMaxLength: 253);
        }

        /// <summary>
        /// Restores the previous column types with the same arguments as Up but old and new
        /// swapped. oldUnicode: false now describes the varchar state being left.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AlterColumn<string>(
                name: "Name",
                table: "DesiredResources",
                type: "nvarchar(253)",
                maxLength: 253,
                schema: "Observability",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "varchar(253)",
                oldUnicode: false,
                oldMaxLength: 253);

            // Widening back to nvarchar(max) cannot truncate, so this step succeeds on any data
            // that Up accepted.
            migrationBuilder.AlterColumn<string>(
                name: "MachineId",
                table: "DesiredResources",
                type: "nvarchar(max)",
                schema: "Observability",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(50)",
                oldMaxLength: 50);

            // Stays nullable in both directions; only the type reverts to nvarchar(253).
            migrationBuilder.AlterColumn<string>(
                name: "KubernetesNamespace",
                table: "DesiredResources",
                type: "nvarchar(253)",
                maxLength: 253,
                schema: "Observability",
                nullable: true,
                oldClrType: typeof(string),
                oldType: "varchar(253)",
                oldUnicode: false,
                oldMaxLength: 253,
                oldNullable: true);

            // Converting varchar back to nvarchar keeps every stored character, because anything
            // varchar can hold is representable in nvarchar.
            migrationBuilder.AlterColumn<string>(
                name: "GroupVersionKind_Version",
                table: "DesiredResources",
                type: "nvarchar(253)",
                maxLength: 253,
                schema: "Observability",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "varchar(253)",
                oldUnicode: false,
                oldMaxLength: 253);

            migrationBuilder.AlterColumn<string>(
                name: "GroupVersionKind_Kind",
                table: "DesiredResources",
                type: "nvarchar(253)",
                maxLength: 253,
                schema: "Observability",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "varchar(253)",
                oldUnicode: false,
                oldMaxLength: 253);

            migrationBuilder.AlterColumn<string>(
                name: "GroupVersionKind_Group",
                table: "DesiredResources",
                type: "nvarchar(253)",
                maxLength: 253,
                schema: "Observability",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "varchar(253)",
                oldUnicode: false,
                oldMaxLength: 253);

            // The default is needed because the column is non-nullable and existing rows must get
            // a value. After a rollback every ApplicationInstance therefore has Status 0, whatever
            // it held before Up.
            migrationBuilder.AddColumn<int>(
                name: "Status",
                table: "ApplicationInstances",
                type: "int",
                schema: "Observability",
                nullable: false,
                defaultValue: 0);
        }

        /// <summary>
        /// Describes the full model after Up has run, so it must agree with what Up leaves behind.
        /// For example, ApplicationInstance below has no Status property and
        /// DesiredResource.MachineId is nvarchar(50).
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Entities without an explicit schema fall into Observability. 128 matches SQL
            // Server's maximum identifier length, which bounds the generated names of keys and
            // indexes.
            modelBuilder
                .HasDefaultSchema("Observability")
                .HasAnnotation("ProductVersion", "8.0.10")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // Sets IDENTITY as the default value-generation strategy for integer keys. Every key
            // in this model is a Guid or a string, so no column here becomes an identity column.
            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            modelBuilder.Entity("Octopus.Observability.Models.ApplicationInstance", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    // A rowversion changes on every write to the row. As a concurrency token it
                    // goes into the WHERE clause of EF updates and deletes, and a stale value
                    // makes SaveChanges throw DbUpdateConcurrencyException instead of overwriting.
                    b.Property<byte[]>("DataVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    // 450 characters times 2 bytes is 900 bytes, which keeps these string columns
                    // usable as keys of the unique index below.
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

                    b.Property<string>("TenantId")
                        .HasColumnType("nvarchar(450)");

                    b.HasKey("Id");

                    // The filter limits uniqueness to rows with a tenant. Two rows with the same
                    // SpaceId, ProjectId and EnvironmentId but TenantId NULL are both allowed,
                    // while two such rows with the same non-null TenantId are rejected.
                    b.HasIndex("SpaceId", "ProjectId", "TenantId", "EnvironmentId")
                        .IsUnique()
                        .HasFilter("[TenantId] IS NOT NULL");

                    b.ToTable("ApplicationInstances", "Observability");
                });

            // DesiredResource uses a Guid key with no value generation configured, so the caller
            // supplies Id. The two non-unique indexes support lookups by owning instance and by
            // DeploymentId.
            modelBuilder.Entity("Octopus.Observability.Models.DesiredResource", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<Guid>("ApplicationInstanceId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<byte[]>("DataVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    b.Property<string>("DeploymentId")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    // KubernetesNamespace is the only optional string column on this entity; Name,
                    // MachineId and DeploymentId are required.
                    b.Property<string>("KubernetesNamespace")
                        .HasMaxLength(253)
                        .IsUnicode(false)
                        .HasColumnType("varchar(253)");

                    b.Property<DateTimeOffset>("LastUpdated")
                        .HasColumnType("datetimeoffset");

                    b.Property<string>("MachineId")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(253)
                        .IsUnicode(false)
                        .HasColumnType("varchar(253)");

                    b.HasKey("Id");

                    b.HasIndex("ApplicationInstanceId");

                    b.HasIndex("DeploymentId");

                    b.ToTable("DesiredResources", "Observability");
                });

            // LiveResource is keyed by instance, machine and SqlResourceKey rather than by Id. Id
            // is a nullable Guid outside the key, and ParentResourceId is a plain nullable column
            // with no relationship configured here.
            modelBuilder.Entity("Octopus.Observability.Models.LiveResource", b =>
                {
                    b.Property<Guid>("ApplicationInstanceId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("MachineId")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("SqlResourceKey")
                        .HasMaxLength(1015)
                        .IsUnicode(false)
                        .HasColumnType("varchar(1015)");

                    b.Property<byte[]>("DataVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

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

                    b.Property<Guid?>("ParentResourceId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("ApplicationInstanceId", "MachineId", "SqlResourceKey");

                    // The primary key's maximum size is 16 + 2×50 + 1015 = 1131 bytes. That
                    // exceeds SQL Server's 900-byte limit for a clustered key but fits the
                    // 1700-byte limit for a nonclustered one, so the key stays nonclustered.
                    SqlServerKeyBuilderExtensions.IsClustered(b.HasKey("ApplicationInstanceId", "MachineId", "SqlResourceKey"), false);

                    // This non-unique clustered index physically groups all rows of one instance
                    // and machine. Reading those rows together then scans a contiguous range.
                    b.HasIndex("ApplicationInstanceId", "MachineId")
                        .IsClustered();

                    b.ToTable("LiveResources", "Observability");
                });

            // A second Entity block for the same type adds to the first; EF merges the
            // configuration. The null navigation means DesiredResource has no reference back to
            // its instance.
            modelBuilder.Entity("Octopus.Observability.Models.DesiredResource", b =>
                {
                    // Cascade delete means deleting an ApplicationInstance also removes all of its
                    // DesiredResources in the database.
                    b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                        .WithMany("DesiredResources")
                        .HasForeignKey("ApplicationInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // GroupVersionKind is stored in the DesiredResources row itself through table
                    // splitting. Its shadow key DesiredResourceId maps onto the owner's Id, and
                    // Group, Kind and Version land in the GroupVersionKind_ columns altered in Up.
                    b.OwnsOne("Octopus.Observability.Models.GroupVersionKind", "GroupVersionKind", b1 =>
                        {
                            b1.Property<Guid>("DesiredResourceId")
                                .HasColumnType("uniqueidentifier");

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

                            b1.HasKey("DesiredResourceId");

                            b1.ToTable("DesiredResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("DesiredResourceId");
                        });

                    // Because the navigation is required and all three properties are required,
                    // the three GroupVersionKind columns are non-nullable.
                    b.Navigation("GroupVersionKind")
                        .IsRequired();
                });

            modelBuilder.Entity("Octopus.Observability.Models.LiveResource", b =>
                {
                    // Deleting an ApplicationInstance likewise cascades to its LiveResources.
                    b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                        .WithMany("LiveResources")
                        .HasForeignKey("ApplicationInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Each owned type on LiveResource repeats the owner's three-part key as shadow
                    // properties. Those properties share the owner's key columns in LiveResources,
                    // so every owned part is tied one-to-one to its row.
                    b.OwnsOne("Octopus.Observability.Models.GroupVersionKind", "GroupVersionKind", b1 =>
                        {
                            b1.Property<Guid>("LiveResourceApplicationInstanceId")
                                .HasColumnType("uniqueidentifier");

                            b1.Property<string>("LiveResourceMachineId")
                                .HasColumnType("nvarchar(50)");

                            b1.Property<string>("LiveResourceSqlResourceKey")
                                .HasColumnType("varchar(1015)");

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

                            b1.HasKey("LiveResourceApplicationInstanceId", "LiveResourceMachineId", "LiveResourceSqlResourceKey");

                            b1.ToTable("LiveResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("LiveResourceApplicationInstanceId", "LiveResourceMachineId", "LiveResourceSqlResourceKey");
                        });

                    // ResourceStatus is stored as Status_Message and Status_StatusCode in
                    // LiveResources. This per-resource status is separate from the
                    // ApplicationInstances.Status column that Up drops.
                    b.OwnsOne("Octopus.Observability.Models.ResourceStatus", "Status", b1 =>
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

                            b1.Property<int>("StatusCode")
                                .HasColumnType("int");

                            b1.HasKey("LiveResourceApplicationInstanceId", "LiveResourceMachineId", "LiveResourceSqlResourceKey");

                            b1.ToTable("LiveResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("LiveResourceApplicationInstanceId", "LiveResourceMachineId", "LiveResourceSqlResourceKey");
                        });

                    // SyncStatus is stored as SyncStatus_Message and SyncStatus_SyncStatusCode.
                    // Both are non-nullable, with Message as unbounded nvarchar(max).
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

                            b1.Property<int>("SyncStatusCode")
                                .HasColumnType("int");

                            b1.HasKey("LiveResourceApplicationInstanceId", "LiveResourceMachineId", "LiveResourceSqlResourceKey");

                            b1.ToTable("LiveResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("LiveResourceApplicationInstanceId", "LiveResourceMachineId", "LiveResourceSqlResourceKey");
                        });

                    // Every owned part of LiveResource is required, so a row must carry
                    // GroupVersionKind, Status and SyncStatus values and none of those columns
                    // accepts NULL.
                    b.Navigation("GroupVersionKind")
                        .IsRequired();

                    b.Navigation("Status")
                        .IsRequired();

                    b.Navigation("SyncStatus")
                        .IsRequired();
                });

            // These two collections are the inverse ends of the cascade relationships configured
            // above for DesiredResource and LiveResource.
            modelBuilder.Entity("Octopus.Observability.Models.ApplicationInstance", b =>
                {
                    b.Navigation("DesiredResources");

                    b.Navigation("LiveResources");
                });
#pragma warning restore 612, 618
        }
    }
}
