/*
 * Converts five integer columns in the Observability schema to required nvarchar(max) text
 * columns, so that enum-like values are stored as strings. Up changes the three status Code
 * columns, the table discriminator and DeploymentStatus, and it runs one SQL update so the
 * discriminator holds type names rather than numbers. Down turns the same five columns back to
 * int, in the same order, with no data step. BuildTargetModel describes the whole entity model as
 * it stands once Up has run, and EF compares it with the next migration's model.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace Octopus.Observability.Persistence.Migrations
{
    /// <summary>
    /// The DbContext attribute binds this migration to ObservabilityDbContext, and the Migration
    /// attribute gives the ID that EF sorts migrations by and writes to its history table once Up
    /// has succeeded.
    /// </summary>
    [DbContext(typeof(ObservabilityDbContext))]
    [Migration("20250214054619_MoveEnumsToStrings")]
    /// <inheritdoc />
    public class MoveEnumsToStrings : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // HealthStatus is an owned type stored in its owner's table, so its Code property
            // appears as the prefixed column HealthStatus_Code, here on the child resource table;
            // nullable false matches IsRequired on Code in the target model.
            migrationBuilder.AlterColumn<string>(
                name: "HealthStatus_Code",
                schema: "Observability",
                table: "ChildKubernetesMonitoredResources",
                type: "nvarchar(max)",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "int");

            // Matches the owned SyncStatus.Code in the target model, which only applied resources
            // carry; child resources have HealthStatus but no SyncStatus.
            migrationBuilder.AlterColumn<string>(
                name: "SyncStatus_Code",
                schema: "Observability",
                table: "AppliedKubernetesMonitoredResources",
                type: "nvarchar(max)",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "int");

            // Same change as the child table's HealthStatus_Code, made to the applied resource
            // table's own copy of that column.
            migrationBuilder.AlterColumn<string>(
                name: "HealthStatus_Code",
                schema: "Observability",
                table: "AppliedKubernetesMonitoredResources",
                type: "nvarchar(max)",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "int");

            // This column is also the TPH discriminator for AppliedKubernetesMonitoredResource,
            // declared as a string in the target model. Values like "Unknown", "Missing" and
            // "Present" can only be stored once the column is text, which is why it has to change
            // type together with the status codes. The cast leaves existing rows with the numbers
            // 0, 1 and 2 as text, which match no type, so they are set to the type names after it.
            migrationBuilder.AlterColumn<string>(
                name: "AppliedKubernetesMonitoredResourceType",
                schema: "Observability",
                table: "AppliedKubernetesMonitoredResources",
                type: "nvarchar(max)",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "int");

            // Has to follow the AlterColumn above, because before it the column is int and the
            // comparisons against '0', '1' and '2' would not be text. For example, a row holding
            // '1' becomes 'Missing'. The WHERE clause leaves every other value alone, so the CASE
            // without an ELSE never writes NULL into this NOT NULL column.
            migrationBuilder.Sql(
                "UPDATE [Observability].[AppliedKubernetesMonitoredResources] SET [AppliedKubernetesMonitoredResourceType] = CASE [AppliedKubernetesMonitoredResourceType] WHEN '0' THEN 'Unknown' WHEN '1' THEN 'Missing' WHEN '2' THEN 'Present' END WHERE [AppliedKubernetesMonitoredResourceType] IN ('0', '1', '2')");

            // ApplicationInstances.DeploymentStatus, declared as a required string in the target
            // model's ApplicationInstance entity.
            migrationBuilder.AlterColumn<string>(
                name: "DeploymentStatus",
                schema: "Observability",
                table: "ApplicationInstances",
                type: "nvarchar(max)",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "int");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each call mirrors one in Up with the old and new types swapped, and there is no SQL
            // step, so the column change itself carries each stored value back to int.
            migrationBuilder.AlterColumn<int>(
                name: "HealthStatus_Code",
                schema: "Observability",
                table: "ChildKubernetesMonitoredResources",
                type: "int",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)");

            migrationBuilder.AlterColumn<int>(
                name: "SyncStatus_Code",
                schema: "Observability",
                table: "AppliedKubernetesMonitoredResources",
                type: "int",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)");

            migrationBuilder.AlterColumn<int>(
                name: "HealthStatus_Code",
                schema: "Observability",
                table: "AppliedKubernetesMonitoredResources",
                type: "int",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)");

            // Up wrote the type names into this column with an UPDATE, and Down has no statement
            // that maps them back to numbers.
            migrationBuilder.AlterColumn<int>(
                name: "AppliedKubernetesMonitoredResourceType",
                schema: "Observability",
                table: "AppliedKubernetesMonitoredResources",
                type: "int",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)");

            // Reverses the last change in Up, again with nullable false.
            migrationBuilder.AlterColumn<int>(
                name: "DeploymentStatus",
                schema: "Observability",
                table: "ApplicationInstances",
                type: "int",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "nvarchar(max)");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // The default schema agrees with the schema argument of each AlterColumn above, and
            // 128 is SQL Server's limit on identifier length.
            modelBuilder
                .HasDefaultSchema("Observability")
                .HasAnnotation("ProductVersion", "8.0.10")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // Makes identity columns the default strategy for integer keys; every key and property
            // below is a Guid, a string, a byte array or a DateTimeOffset.
            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            // Root entity; applied, child and desired resources all point to it through
            // ApplicationInstanceId.
            modelBuilder.Entity("Octopus.Observability.Models.ApplicationInstance", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    // SQL Server sets a new rowversion value on each insert and update, and EF
                    // puts the value it last read into the WHERE of its UPDATE and DELETE
                    // statements, so a row changed in between matches nothing and the save fails
                    // with a concurrency error.
                    b.Property<byte[]>("DataVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    // Now text, which matches the column type set at the end of Up.
                    b.Property<string>("DeploymentStatus")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // nvarchar(450) takes at most 900 bytes (450 characters at 2 bytes each), SQL
                    // Server's limit for an index key column; all four of these id columns are in
                    // the unique index below.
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

                    // Optional, unlike the other id columns; the unique index below treats a null
                    // here as a special case.
                    b.Property<string>("TenantId")
                        .HasColumnType("nvarchar(450)");

                    b.HasKey("Id");

                    // Because of the filter, only rows with a TenantId take part in the uniqueness
                    // check: two rows with the same space, project and environment and a null
                    // TenantId are both allowed, while two with the same non-null TenantId are
                    // rejected.
                    b.HasIndex("SpaceId", "ProjectId", "TenantId", "EnvironmentId")
                        .IsUnique()
                        .HasFilter("[TenantId] IS NOT NULL");

                    b.ToTable("ApplicationInstances", "Observability");
                });

            // One table holds this type and all its subtypes. DesiredResourceId is both the key
            // and the foreign key to DesiredResource, which is set up further down.
            modelBuilder.Entity("Octopus.Observability.Models.AppliedKubernetesMonitoredResource", b =>
                {
                    b.Property<Guid>("DesiredResourceId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<Guid>("ApplicationInstanceId")
                        .HasColumnType("uniqueidentifier");

                    // Holds the type name of each row, as set up by HasDiscriminator below; now
                    // text, which is what the migration above changed.
                    b.Property<string>("AppliedKubernetesMonitoredResourceType")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<byte[]>("DataVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    b.Property<DateTimeOffset>("LastUpdated")
                        .HasColumnType("datetimeoffset");

                    // Bounded to 50 characters, the same length MachineId has in every entity
                    // here.
                    b.Property<string>("MachineId")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.HasKey("DesiredResourceId");

                    b.HasIndex("ApplicationInstanceId");

                    b.ToTable("AppliedKubernetesMonitoredResources", "Observability");

                    // EF reads this column to decide which subtype to build for a row and writes
                    // the subtype's value on insert, using the values set under the Unknown,
                    // Missing and Present entities below.
                    b.HasDiscriminator<string>("AppliedKubernetesMonitoredResourceType");

                    // With TPH, the columns that only subtypes declare, such as Name,
                    // KubernetesNamespace and Id, live in this same table and must stay nullable
                    // in the database, since rows of other types have no value for them.
                    b.UseTphMappingStrategy();
                });

            // Keyed by instance, machine and resource key together rather than by the Id property
            // declared further down.
            modelBuilder.Entity("Octopus.Observability.Models.ChildKubernetesMonitoredResource", b =>
                {
                    b.Property<Guid>("ApplicationInstanceId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("MachineId")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    // Non-Unicode varchar, so 1015 characters take 1015 bytes in the key.
                    b.Property<string>("SqlResourceKey")
                        .HasMaxLength(1015)
                        .IsUnicode(false)
                        .HasColumnType("varchar(1015)");

                    b.Property<byte[]>("DataVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    // A plain column; the key declared below does not include it.
                    b.Property<Guid>("Id")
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

                    // Nullable Guid with no relationship set up in this model.
                    b.Property<Guid?>("ParentResourceId")
                        .HasColumnType("uniqueidentifier");

                    // The three key columns add up to 16 + 100 (nvarchar(50) at 2 bytes a
                    // character) + 1015 = 1131 bytes, more than the 900-byte limit SQL Server sets
                    // for a clustered index key.
                    b.HasKey("ApplicationInstanceId", "MachineId", "SqlResourceKey");

                    // So the primary key is made nonclustered, which raises its key limit to 1700
                    // bytes, and the clustering role moves to the index below.
                    SqlServerKeyBuilderExtensions.IsClustered(b.HasKey("ApplicationInstanceId", "MachineId", "SqlResourceKey"), false);

                    b.HasIndex("ApplicationInstanceId", "MachineId");

                    // The clustered index uses only instance and machine (16 + 100 = 116 bytes),
                    // so each instance's rows for one machine are stored next to each other on
                    // disk.
                    SqlServerIndexBuilderExtensions.IsClustered(b.HasIndex("ApplicationInstanceId", "MachineId"));

                    b.ToTable("ChildKubernetesMonitoredResources", "Observability");
                });

            // Stored in its own table; it is the principal of the one-to-one link from an applied
            // resource.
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

                    // Non-unique index, so many desired resources can share a DeploymentId.
                    b.HasIndex("DeploymentId");

                    b.ToTable("DesiredResources", "Observability");
                });

            // Intermediate subtype: Missing and Present both derive from it, and it adds name,
            // namespace and a GroupVersionKind to the shared table.
            modelBuilder.Entity("Octopus.Observability.Models.KnownKubernetesMonitoredResource", b =>
                {
                    b.HasBaseType("Octopus.Observability.Models.AppliedKubernetesMonitoredResource");

                    b.Property<string>("KubernetesNamespace")
                        .HasMaxLength(253)
                        .IsUnicode(false)
                        .HasColumnType("varchar(253)");

                    // IsRequired binds at the EF level; in the shared table the Name column stays
                    // nullable so that Unknown rows, which lack it, can be stored.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(253)
                        .IsUnicode(false)
                        .HasColumnType("varchar(253)");
                });

            modelBuilder.Entity("Octopus.Observability.Models.UnknownKubernetesMonitoredResource", b =>
                {
                    b.HasBaseType("Octopus.Observability.Models.AppliedKubernetesMonitoredResource");

                    // "Unknown" is the value the SQL update in Up writes for the old number 0.
                    b.HasDiscriminator().HasValue("Unknown");
                });

            modelBuilder.Entity("Octopus.Observability.Models.MissingKubernetesMonitoredResource", b =>
                {
                    b.HasBaseType("Octopus.Observability.Models.KnownKubernetesMonitoredResource");

                    // Rows with this discriminator get the Known columns but no Id.
                    b.HasDiscriminator().HasValue("Missing");
                });

            modelBuilder.Entity("Octopus.Observability.Models.PresentKubernetesMonitoredResource", b =>
                {
                    b.HasBaseType("Octopus.Observability.Models.KnownKubernetesMonitoredResource");

                    // Adds an Id column to the shared table that only Present rows fill.
                    b.Property<Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    // Matches the value written for the old number 2.
                    b.HasDiscriminator().HasValue("Present");
                });

            modelBuilder.Entity("Octopus.Observability.Models.AppliedKubernetesMonitoredResource", b =>
                {
                    // Restrict makes the database refuse to delete an ApplicationInstance while
                    // any applied resource row still refers to it.
                    b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                        .WithMany()
                        .HasForeignKey("ApplicationInstanceId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    // The dependent's key doubles as the foreign key, so each DesiredResource can
                    // have at most one applied resource, and Restrict blocks deleting a
                    // DesiredResource that still has one.
                    b.HasOne("Octopus.Observability.Models.DesiredResource", null)
                        .WithOne()
                        .HasForeignKey("Octopus.Observability.Models.AppliedKubernetesMonitoredResource", "DesiredResourceId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    // Owned type stored in the owner's table; its key is a shadow copy of the
                    // owner's DesiredResourceId, mapped onto that same column, and its properties
                    // become HealthStatus_Code and HealthStatus_Message.
                    b.OwnsOne("Octopus.Observability.Models.HealthStatus", "HealthStatus", b1 =>
                        {
                            b1.Property<Guid>("AppliedKubernetesMonitoredResourceDesiredResourceId")
                                .HasColumnType("uniqueidentifier");

                            b1.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b1.Property<string>("Message")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b1.HasKey("AppliedKubernetesMonitoredResourceDesiredResourceId");

                            b1.ToTable("AppliedKubernetesMonitoredResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("AppliedKubernetesMonitoredResourceDesiredResourceId");
                        });

                    // Same layout as HealthStatus, giving the columns SyncStatus_Code and
                    // SyncStatus_Message.
                    b.OwnsOne("Octopus.Observability.Models.SyncStatus", "SyncStatus", b1 =>
                        {
                            b1.Property<Guid>("AppliedKubernetesMonitoredResourceDesiredResourceId")
                                .HasColumnType("uniqueidentifier");

                            b1.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b1.Property<string>("Message")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b1.HasKey("AppliedKubernetesMonitoredResourceDesiredResourceId");

                            b1.ToTable("AppliedKubernetesMonitoredResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("AppliedKubernetesMonitoredResourceDesiredResourceId");
                        });

                    // Required navigations mean a row always carries both status objects, so their
                    // Code and Message columns can be NOT NULL.
                    b.Navigation("HealthStatus")
                        .IsRequired();

                    b.Navigation("SyncStatus")
                        .IsRequired();
                });

            modelBuilder.Entity("Octopus.Observability.Models.ChildKubernetesMonitoredResource", b =>
                {
                    // Same Restrict rule as for applied resources: an instance with child rows
                    // cannot be deleted until those rows are gone.
                    b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                        .WithMany()
                        .HasForeignKey("ApplicationInstanceId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    // The owned key repeats all three parts of the child's composite key, because
                    // an owned type in a shared table must have the same key as its owner.
                    b.OwnsOne("Octopus.Observability.Models.GroupVersionKind", "GroupVersionKind", b1 =>
                        {
                            b1.Property<Guid>("ChildKubernetesMonitoredResourceApplicationInstanceId")
                                .HasColumnType("uniqueidentifier");

                            // The key columns use the owner's store types, nvarchar(50) and
                            // varchar(1015), so they map onto the owner's own key columns instead
                            // of adding new ones.
                            b1.Property<string>("ChildKubernetesMonitoredResourceMachineId")
                                .HasColumnType("nvarchar(50)");

                            b1.Property<string>("ChildKubernetesMonitoredResourceSqlResourceKey")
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

                            b1.HasKey("ChildKubernetesMonitoredResourceApplicationInstanceId", "ChildKubernetesMonitoredResourceMachineId", "ChildKubernetesMonitoredResourceSqlResourceKey");

                            b1.ToTable("ChildKubernetesMonitoredResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("ChildKubernetesMonitoredResourceApplicationInstanceId", "ChildKubernetesMonitoredResourceMachineId", "ChildKubernetesMonitoredResourceSqlResourceKey");
                        });

                    // Same three-part key as GroupVersionKind, which gives the HealthStatus_Code
                    // column that the first AlterColumn in Up changes.
                    b.OwnsOne("Octopus.Observability.Models.HealthStatus", "HealthStatus", b1 =>
                        {
                            b1.Property<Guid>("ChildKubernetesMonitoredResourceApplicationInstanceId")
                                .HasColumnType("uniqueidentifier");

                            b1.Property<string>("ChildKubernetesMonitoredResourceMachineId")
                                .HasColumnType("nvarchar(50)");

                            b1.Property<string>("ChildKubernetesMonitoredResourceSqlResourceKey")
                                .HasColumnType("varchar(1015)");

                            b1.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b1.Property<string>("Message")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b1.HasKey("ChildKubernetesMonitoredResourceApplicationInstanceId", "ChildKubernetesMonitoredResourceMachineId", "ChildKubernetesMonitoredResourceSqlResourceKey");

                            b1.ToTable("ChildKubernetesMonitoredResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("ChildKubernetesMonitoredResourceApplicationInstanceId", "ChildKubernetesMonitoredResourceMachineId", "ChildKubernetesMonitoredResourceSqlResourceKey");
                        });

                    // Both owned objects are required, so their Group, Kind, Version, Code and
                    // Message columns stay NOT NULL in this table.
                    b.Navigation("GroupVersionKind")
                        .IsRequired();

                    b.Navigation("HealthStatus")
                        .IsRequired();
                });

            modelBuilder.Entity("Octopus.Observability.Models.DesiredResource", b =>
                {
                    // The only relationship here with Cascade and with a named inverse navigation:
                    // deleting an ApplicationInstance also deletes its DesiredResources.
                    b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                        .WithMany("DesiredResources")
                        .HasForeignKey("ApplicationInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // Stored in the DesiredResources table under the single DesiredResourceId key,
                    // unlike the child's three-part key.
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

                    b.Navigation("GroupVersionKind")
                        .IsRequired();
                });

            modelBuilder.Entity("Octopus.Observability.Models.KnownKubernetesMonitoredResource", b =>
                {
                    // GroupVersionKind columns for Known rows in the shared applied table; Unknown
                    // rows leave them empty.
                    b.OwnsOne("Octopus.Observability.Models.GroupVersionKind", "GroupVersionKind", b1 =>
                        {
                            b1.Property<Guid>("KnownKubernetesMonitoredResourceDesiredResourceId")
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

                            // A shadow concurrency token mapped onto the owner's existing
                            // DataVersion column, so that a save which changes only these owned
                            // columns still checks the row version.
                            b1.Property<byte[]>("_TableSharingConcurrencyTokenConvention_DataVersion")
                                .IsConcurrencyToken()
                                .IsRequired()
                                .ValueGeneratedOnAddOrUpdate()
                                .HasColumnType("rowversion")
                                .HasColumnName("DataVersion");

                            b1.HasKey("KnownKubernetesMonitoredResourceDesiredResourceId");

                            b1.ToTable("AppliedKubernetesMonitoredResources", "Observability");

                            // The foreign key is the same DesiredResourceId column that keys the
                            // owning row.
                            b1.WithOwner()
                                .HasForeignKey("KnownKubernetesMonitoredResourceDesiredResourceId");
                        });

                    b.Navigation("GroupVersionKind")
                        .IsRequired();
                });

            modelBuilder.Entity("Octopus.Observability.Models.ApplicationInstance", b =>
                {
                    // Declares the inverse side of the Cascade relationship, letting an
                    // ApplicationInstance reach its DesiredResources.
                    b.Navigation("DesiredResources");
                });
        }
    }
}
