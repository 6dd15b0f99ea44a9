/*
 * Adds a required ResourceSourceType string column to the ChildKubernetesMonitoredResources and
 * AppliedKubernetesMonitoredResources tables in the Observability schema, and drops both columns
 * again on rollback. Up and Down mirror each other: Up adds the two columns, and Down removes the
 * same two. BuildTargetModel runs no SQL. It records the complete EF Core model as it stands after
 * this migration, and EF compares that model with the current one when it scaffolds the next
 * migration. The attributes bind the class to ObservabilityDbContext and give it the id that
 * orders it among the context's other migrations.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Octopus.Observability.Models;

#nullable disable

namespace Octopus.Observability.Persistence.Migrations
{
    /// <summary>
    /// EF Core writes the Migration id into its history table once Up has run. Renaming the id
    /// would make a database that has already been migrated treat this migration as new and try to
    /// add the columns a second time.
    /// </summary>
    [DbContext(typeof(ObservabilityDbContext))]
    [Migration("20251027022738_AddResourceSourceTypeToResources")]
    public class AddResourceSourceTypeToResources : Migration
    {
        /// <summary>
        /// Both columns are NOT NULL, so rows that already exist need a value when the column is
        /// added. The empty-string default fills every such row, so reads of old rows return ""
        /// rather than null.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nvarchar(max) with no length cap, unlike the nvarchar(21)
            // ResourceSourceType on DesiredResources. SQL Server cannot use a max-length column as
            // an index key column, so an index on this column would first need a length change.
            migrationBuilder.AddColumn<string>(
                name: "ResourceSourceType",
                schema: "Observability",
                table: "ChildKubernetesMonitoredResources",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "");

            // The two AddColumn calls are independent, so their order does not matter.
            migrationBuilder.AddColumn<string>(
                name: "ResourceSourceType",
                schema: "Observability",
                table: "AppliedKubernetesMonitoredResources",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "");
        }

        /// <summary>
        /// Drops exactly the columns Up added, so any values written to them since are lost on
        /// rollback.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "ResourceSourceType",
                schema: "Observability",
                table: "ChildKubernetesMonitoredResources");

            migrationBuilder.DropColumn(
                name: "ResourceSourceType",
                schema: "Observability",
                table: "AppliedKubernetesMonitoredResources");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Every table below also names the Observability schema explicitly. The 128-character
            // identifier limit is SQL Server's own limit on object names.
            modelBuilder
                .HasDefaultSchema("Observability")
                .HasAnnotation("ProductVersion", "8.0.20")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // Sets SQL Server IDENTITY as the default value strategy for integer keys. Every key
            // in this model is a Guid or a string, so it applies to none of the keys shown.
            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            modelBuilder.Entity("Octopus.Observability.Models.ApplicationInstance", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    // SQL Server sets a rowversion on each insert and update. As a concurrency
                    // token, its loaded value goes into the WHERE clause of EF's UPDATE and DELETE
                    // statements. If another writer changed the row, no row matches and EF throws
                    // DbUpdateConcurrencyException. Every entity below uses the same pattern.
                    b.Property<byte[]>("DataVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    b.Property<string>("DeploymentStatus")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    // 450 Unicode characters take 900 bytes, the SQL Server limit for index keys
                    // on older versions. These id columns sit in the unique index below.
                    b.Property<string>("EnvironmentId")
                        .IsRequired()
                        .HasColumnType("nvarchar(450)");

                    b.Property<bool>("IsDeleting")
                        .HasColumnType("bit");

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

                    // Only rows with a non-null TenantId are checked for uniqueness. For example,
                    // two rows with the same Space, Project and Environment and a null TenantId
                    // are both accepted. Two rows that share a TenantId and the other three values
                    // are rejected.
                    b.HasIndex("SpaceId", "ProjectId", "TenantId", "EnvironmentId")
                        .IsUnique()
                        .HasFilter("[TenantId] IS NOT NULL");

                    b.ToTable("ApplicationInstances", "Observability");
                });

            // Root of a table-per-hierarchy mapping, so the Known, Unknown, Missing and Present
            // subtypes all live in this one table. DesiredResourceId is both the primary key and
            // the foreign key to KubernetesDesiredResource (see the WithOne further down), so each
            // desired resource has at most one applied row.
            modelBuilder.Entity("Octopus.Observability.Models.AppliedKubernetesMonitoredResource", b =>
                {
                    b.Property<Guid>("DesiredResourceId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<Guid>("ApplicationInstanceId")
                        .HasColumnType("uniqueidentifier");

                    // The 34-character cap fits the longest discriminator value below,
                    // "AppliedKubernetesMonitoredResource": 7 + 10 + 9 + 8 = 34 characters. A
                    // longer subtype value would need this column widened.
                    b.Property<string>("AppliedKubernetesMonitoredResourceType")
                        .IsRequired()
                        .HasMaxLength(34)
                        .HasColumnType("nvarchar(34)");

                    b.Property<byte[]>("DataVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    b.Property<DateTimeOffset>("LastUpdated")
                        .HasColumnType("datetimeoffset");

                    b.Property<string>("ResourceSourceId")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    // Matches the column Up adds. It is a plain required column, not a
                    // discriminator.
                    b.Property<string>("ResourceSourceType")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.HasKey("DesiredResourceId");

                    b.HasIndex("ApplicationInstanceId");

                    b.ToTable("AppliedKubernetesMonitoredResources", "Observability");

                    // Discriminator values stored in this table are
                    // "AppliedKubernetesMonitoredResource" for the root,
                    // "KnownKubernetesMonitoredResource", "Unknown", "Missing" and "Present".
                    // Existing rows depend on these exact strings.
                    b.HasDiscriminator<string>("AppliedKubernetesMonitoredResourceType").HasValue("AppliedKubernetesMonitoredResource");

                    b.UseTphMappingStrategy();
                });

            // The composite primary key is declared non-clustered, and a separate clustered index
            // on (ApplicationInstanceId, ResourceSourceId) groups rows physically by instance and
            // source. That clustered index is not unique, so SQL Server adds its own hidden
            // uniquifier to duplicate keys.
            modelBuilder.Entity("Octopus.Observability.Models.ChildKubernetesMonitoredResource", b =>
                {
                    b.Property<Guid>("ApplicationInstanceId")
                        .HasColumnType("uniqueidentifier");

                    // ResourceSourceId is not marked required here, but it is part of the primary
                    // key, so the database still keeps it non-null.
                    b.Property<string>("ResourceSourceId")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    // The key size explains the non-clustered primary key. A Guid (16 bytes), 50
                    // Unicode characters (100 bytes) and 1015 single-byte characters add up to
                    // 1131 bytes. That exceeds SQL Server's 900-byte cap for clustered keys but
                    // fits within its 1700-byte cap for non-clustered keys.
                    b.Property<string>("SqlResourceKey")
                        .HasMaxLength(1015)
                        .IsUnicode(false)
                        .HasColumnType("varchar(1015)");

                    b.Property<byte[]>("DataVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    b.Property<Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("KubernetesNamespace")
                        .HasMaxLength(253)
                        .IsUnicode(false)
                        .HasColumnType("varchar(253)");

                    b.Property<DateTimeOffset>("LastUpdated")
                        .HasColumnType("datetimeoffset");

                    // ManifestId is a nullable Guid with no relationship configured in this model,
                    // so the database does not check it against KubernetesManifests.
                    b.Property<Guid?>("ManifestId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(253)
                        .IsUnicode(false)
                        .HasColumnType("varchar(253)");

                    // ParentResourceId and RootParentResourceId are plain Guid columns. No foreign
                    // key or index is configured for them here.
                    b.Property<Guid>("ParentResourceId")
                        .HasColumnType("uniqueidentifier");

                    // Matches the column Up adds to this table.
                    b.Property<string>("ResourceSourceType")
                        .IsRequired()
                        .HasColumnType("nvarchar(max)");

                    b.Property<Guid>("RootParentResourceId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("ApplicationInstanceId", "ResourceSourceId", "SqlResourceKey");

                    SqlServerKeyBuilderExtensions.IsClustered(b.HasKey("ApplicationInstanceId", "ResourceSourceId", "SqlResourceKey"), false);

                    b.HasIndex("ApplicationInstanceId", "ResourceSourceId");

                    SqlServerIndexBuilderExtensions.IsClustered(b.HasIndex("ApplicationInstanceId", "ResourceSourceId"));

                    b.ToTable("ChildKubernetesMonitoredResources", "Observability");
                });

            // A second table-per-hierarchy root. Here the discriminator column is itself named
            // ResourceSourceType, so on this table that name holds the subtype value. Its values
            // are "DesiredResource", "ArgoCDInstance" and "KubernetesMonitor", the longest at 17
            // characters, within the 21-character cap.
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

                    b.Property<string>("ResourceSourceId")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.Property<string>("ResourceSourceType")
                        .IsRequired()
                        .HasMaxLength(21)
                        .HasColumnType("nvarchar(21)");

                    b.HasKey("Id");

                    b.ToTable("DesiredResources", "Observability");

                    b.HasDiscriminator<string>("ResourceSourceType").HasValue("DesiredResource");

                    b.UseTphMappingStrategy();
                });

            // Stores a patch as an opaque binary blob keyed by Guid. The JsonPatchId column on
            // Present rows refers to it without a configured foreign key.
            modelBuilder.Entity("Octopus.Observability.Models.KubernetesJsonPatch", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<byte[]>("DataVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    b.Property<byte[]>("JsonPatch")
                        .IsRequired()
                        .HasColumnType("varbinary(max)");

                    b.HasKey("Id");

                    b.ToTable("KubernetesJsonPatches", "Observability");
                });

            // Stores a manifest as an opaque binary blob keyed by Guid. ManifestId columns on
            // Present and child rows point here without a configured foreign key.
            modelBuilder.Entity("Octopus.Observability.Models.KubernetesManifest", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<byte[]>("DataVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    b.Property<byte[]>("Manifest")
                        .IsRequired()
                        .HasColumnType("varbinary(max)");

                    b.HasKey("Id");

                    b.ToTable("KubernetesManifests", "Observability");
                });

            // Known rows add Name and KubernetesNamespace to the shared applied table. In
            // table-per-hierarchy mapping, EF makes a derived type's columns nullable in the
            // database because Unknown rows have no value there. So Name is required only by EF,
            // on Known rows and their subtypes.
            modelBuilder.Entity("Octopus.Observability.Models.KnownKubernetesMonitoredResource", b =>
                {
                    b.HasBaseType("Octopus.Observability.Models.AppliedKubernetesMonitoredResource");

                    b.Property<string>("KubernetesNamespace")
                        .HasMaxLength(253)
                        .IsUnicode(false)
                        .HasColumnType("varchar(253)");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(253)
                        .IsUnicode(false)
                        .HasColumnType("varchar(253)");

                    b.HasDiscriminator().HasValue("KnownKubernetesMonitoredResource");
                });

            // Unknown adds no columns; only its discriminator value, "Unknown", sets it apart.
            modelBuilder.Entity("Octopus.Observability.Models.UnknownKubernetesMonitoredResource", b =>
                {
                    b.HasBaseType("Octopus.Observability.Models.AppliedKubernetesMonitoredResource");

                    b.HasDiscriminator().HasValue("Unknown");
                });

            // ArgoCD rows add no columns of their own to DesiredResources.
            modelBuilder.Entity("Octopus.Observability.Models.ArgoCDDesiredResource", b =>
                {
                    b.HasBaseType("Octopus.Observability.Models.DesiredResource");

                    b.HasDiscriminator().HasValue("ArgoCDInstance");
                });

            // DeploymentId and both indexes sit in the shared DesiredResources table. Only
            // KubernetesMonitor rows are expected to carry a DeploymentId, so the column is
            // nullable in the database.
            modelBuilder.Entity("Octopus.Observability.Models.KubernetesDesiredResource", b =>
                {
                    b.HasBaseType("Octopus.Observability.Models.DesiredResource");

                    b.Property<string>("DeploymentId")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.HasIndex("ApplicationInstanceId");

                    b.HasIndex("DeploymentId");

                    b.HasDiscriminator().HasValue("KubernetesMonitor");
                });

            // Missing and Present both derive from Known, so they share its Name, namespace and
            // GroupVersionKind columns.
            modelBuilder.Entity("Octopus.Observability.Models.MissingKubernetesMonitoredResource", b =>
                {
                    b.HasBaseType("Octopus.Observability.Models.KnownKubernetesMonitoredResource");

                    b.HasDiscriminator().HasValue("Missing");
                });

            modelBuilder.Entity("Octopus.Observability.Models.PresentKubernetesMonitoredResource", b =>
                {
                    b.HasBaseType("Octopus.Observability.Models.KnownKubernetesMonitoredResource");

                    // Present's own Id is a separate column from the table key, DesiredResourceId.
                    // Other rows in the shared table leave it empty.
                    b.Property<Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.Property<Guid?>("JsonPatchId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<Guid?>("ManifestId")
                        .HasColumnType("uniqueidentifier");

                    b.HasDiscriminator().HasValue("Present");
                });

            modelBuilder.Entity("Octopus.Observability.Models.AppliedKubernetesMonitoredResource", b =>
                {
                    // Restrict blocks deleting an ApplicationInstance while applied rows still
                    // reference it. Combined with the Restrict on the next relationship, the
                    // applied rows must be deleted before either parent.
                    b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                        .WithMany()
                        .HasForeignKey("ApplicationInstanceId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    // The foreign key is the table's own primary key, which makes this a strict
                    // one-to-one link to a KubernetesDesiredResource.
                    b.HasOne("Octopus.Observability.Models.KubernetesDesiredResource", null)
                        .WithOne()
                        .HasForeignKey("Octopus.Observability.Models.AppliedKubernetesMonitoredResource", "DesiredResourceId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    // The owned HealthStatus is stored in the owner's row through table splitting.
                    // With no HasColumnName, EF names its columns HealthStatus_Code and
                    // HealthStatus_Message. Its key is the owner's DesiredResourceId.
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

                    // SyncStatus follows the same pattern, producing SyncStatus_Code and
                    // SyncStatus_Message columns in the same row.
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

                    // Because both navigations are required, EF refuses to save an applied
                    // resource whose HealthStatus or SyncStatus is null.
                    b.Navigation("HealthStatus")
                        .IsRequired();

                    b.Navigation("SyncStatus")
                        .IsRequired();
                });

            modelBuilder.Entity("Octopus.Observability.Models.ChildKubernetesMonitoredResource", b =>
                {
                    // As with applied rows, Restrict means child rows must be removed before their
                    // ApplicationInstance can be deleted.
                    b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                        .WithMany()
                        .HasForeignKey("ApplicationInstanceId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    // Owned types on the child entity repeat all three key parts, since they share
                    // the owner's composite primary key. The column types match the owner's key
                    // columns so the split rows line up.
                    b.OwnsOne("Octopus.Observability.Models.GroupVersionKind", "GroupVersionKind", b1 =>
                        {
                            b1.Property<Guid>("ChildKubernetesMonitoredResourceApplicationInstanceId")
                                .HasColumnType("uniqueidentifier");

                            b1.Property<string>("ChildKubernetesMonitoredResourceResourceSourceId")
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

                            b1.HasKey("ChildKubernetesMonitoredResourceApplicationInstanceId", "ChildKubernetesMonitoredResourceResourceSourceId", "ChildKubernetesMonitoredResourceSqlResourceKey");

                            b1.ToTable("ChildKubernetesMonitoredResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("ChildKubernetesMonitoredResourceApplicationInstanceId", "ChildKubernetesMonitoredResourceResourceSourceId", "ChildKubernetesMonitoredResourceSqlResourceKey");
                        });

                    // HealthStatus on child rows is stored the same way as on applied rows, with
                    // no SyncStatus counterpart.
                    b.OwnsOne("Octopus.Observability.Models.HealthStatus", "HealthStatus", b1 =>
                        {
                            b1.Property<Guid>("ChildKubernetesMonitoredResourceApplicationInstanceId")
                                .HasColumnType("uniqueidentifier");

                            b1.Property<string>("ChildKubernetesMonitoredResourceResourceSourceId")
                                .HasColumnType("nvarchar(50)");

                            b1.Property<string>("ChildKubernetesMonitoredResourceSqlResourceKey")
                                .HasColumnType("varchar(1015)");

                            b1.Property<string>("Code")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b1.Property<string>("Message")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b1.HasKey("ChildKubernetesMonitoredResourceApplicationInstanceId", "ChildKubernetesMonitoredResourceResourceSourceId", "ChildKubernetesMonitoredResourceSqlResourceKey");

                            b1.ToTable("ChildKubernetesMonitoredResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("ChildKubernetesMonitoredResourceApplicationInstanceId", "ChildKubernetesMonitoredResourceResourceSourceId", "ChildKubernetesMonitoredResourceSqlResourceKey");
                        });

                    b.Navigation("GroupVersionKind")
                        .IsRequired();

                    b.Navigation("HealthStatus")
                        .IsRequired();
                });

            modelBuilder.Entity("Octopus.Observability.Models.DesiredResource", b =>
                {
                    // GroupVersionKind is stored in the DesiredResources row and keyed by its Id,
                    // so every desired-resource subtype carries Group, Version and Kind.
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
                    // Known rows get their own GroupVersionKind columns in the applied table.
                    // Unknown rows have none.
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

                            // Under EF's table-sharing convention, this shadow property maps onto
                            // the owner's DataVersion rowversion column. An update that touches
                            // only the owned Group, Version or Kind values is therefore still
                            // checked against concurrent writes to the row.
                            b1.Property<byte[]>("_TableSharingConcurrencyTokenConvention_DataVersion")
                                .IsConcurrencyToken()
                                .IsRequired()
                                .ValueGeneratedOnAddOrUpdate()
                                .HasColumnType("rowversion")
                                .HasColumnName("DataVersion");

                            b1.Property<string>("Version")
                                .IsRequired()
                                .HasMaxLength(253)
                                .IsUnicode(false)
                                .HasColumnType("varchar(253)");

                            b1.HasKey("KnownKubernetesMonitoredResourceDesiredResourceId");

                            b1.ToTable("AppliedKubernetesMonitoredResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("KnownKubernetesMonitoredResourceDesiredResourceId");
                        });

                    b.Navigation("GroupVersionKind")
                        .IsRequired();
                });

            modelBuilder.Entity("Octopus.Observability.Models.KubernetesDesiredResource", b =>
                {
                    // Unlike the Restrict links above, deleting an ApplicationInstance cascades to
                    // its Kubernetes desired resources. The delete still fails while any applied
                    // or child row references the instance, because those links are Restrict.
                    b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                        .WithMany("DesiredResources")
                        .HasForeignKey("ApplicationInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();
                });

            modelBuilder.Entity("Octopus.Observability.Models.ApplicationInstance", b =>
                {
                    // This is the inverse of the WithMany("DesiredResources") link above, so
                    // loading an instance's DesiredResources follows that cascade relationship.
                    b.Navigation("DesiredResources");
                });
        }
    }
}
