/*
 * Changes two tables in the Observability schema and records the model that results. Up makes
 * ChildKubernetesMonitoredResources.ParentResourceId required, adds a required
 * RootParentResourceId column beside it, and narrows the AppliedKubernetesMonitoredResourceType
 * discriminator column from nvarchar(max) to nvarchar(34). Down reverses all three changes.
 * BuildTargetModel describes every entity, column, key, index and relationship as they stand after
 * Up, and EF Core reads it as metadata, not as SQL to run. The DbContext and Migration attributes
 * bind the class to ObservabilityDbContext and give the ID under which the applied migration is
 * recorded in the migrations history table.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Octopus.Observability.Persistence;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Octopus.Observability.Persistence.Migrations;

/// <inheritdoc />
[DbContext(typeof(ObservabilityDbContext))]
[Migration("20250313053757_AddRootParentResourceId")]
public class AddRootParentResourceId : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Switches ParentResourceId from nullable to NOT NULL. SQL Server refuses that change
        // while any row still holds NULL, so a default value is supplied with it.
        migrationBuilder.AlterColumn<Guid>(
            name: "ParentResourceId",
            schema: "Observability",
            table: "ChildKubernetesMonitoredResources",
            type: "uniqueidentifier",
            nullable: false,
            defaultValue: new Guid("00000000-0000-0000-0000-000000000000"),
            oldClrType: typeof(Guid),
            oldType: "uniqueidentifier",
            oldNullable: true);

        // Adding a NOT NULL column to a table that already has rows needs a default, and each
        // existing row receives the value given here.
        migrationBuilder.AddColumn<Guid>(
            name: "RootParentResourceId",
            schema: "Observability",
            table: "ChildKubernetesMonitoredResources",
            type: "uniqueidentifier",
            nullable: false,
            defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

        // Narrows the table-per-hierarchy discriminator column. The longest discriminator value in
        // the target model is "AppliedKubernetesMonitoredResource", which is 7 + 10 + 9 + 8 = 34
        // characters, so every value the model writes fits. SQL Server rejects this ALTER if any
        // stored value is longer than 34 characters.
        migrationBuilder.AlterColumn<string>(
            name: "AppliedKubernetesMonitoredResourceType",
            schema: "Observability",
            table: "AppliedKubernetesMonitoredResources",
            type: "nvarchar(34)",
            maxLength: 34,
            nullable: false,
            oldClrType: typeof(string),
            oldType: "nvarchar(max)");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping RootParentResourceId discards whatever it held. Rolling back and reapplying
        // therefore leaves every row with the default again.
        migrationBuilder.DropColumn(
            name: "RootParentResourceId",
            schema: "Observability",
            table: "ChildKubernetesMonitoredResources");

        // Makes ParentResourceId nullable again. No default is passed, and existing values stay in
        // place rather than being reset to NULL.
        migrationBuilder.AlterColumn<Guid>(
            name: "ParentResourceId",
            schema: "Observability",
            table: "ChildKubernetesMonitoredResources",
            type: "uniqueidentifier",
            nullable: true,
            oldClrType: typeof(Guid),
            oldType: "uniqueidentifier");

        // Widens the discriminator back to nvarchar(max). Widening cannot truncate, so all stored
        // values are kept.
        migrationBuilder.AlterColumn<string>(
            name: "AppliedKubernetesMonitoredResourceType",
            schema: "Observability",
            table: "AppliedKubernetesMonitoredResources",
            type: "nvarchar(max)",
            nullable: false,
            oldClrType: typeof(string),
            oldType: "nvarchar(34)",
            oldMaxLength: 34);
    }

    /// <summary>
    /// Builds the full model as it stands after this migration, naming each entity type by string
    /// rather than by CLR type. None of these calls produce SQL when the migration runs.
    /// </summary>
    protected override void BuildTargetModel(ModelBuilder modelBuilder)
    {
        // Sets Observability as the schema for tables declared without one. It also records SQL
        // Server's 128-character identifier limit, which EF Core uses when shortening generated
        // key, index and constraint names.
        modelBuilder
            .HasDefaultSchema("Observability")
            .HasAnnotation("ProductVersion", "8.0.13")
            .HasAnnotation("Relational:MaxIdentifierLength", 128);

        // Makes SQL Server IDENTITY the model-wide default value-generation strategy for numeric
        // keys. Every key in this model is a Guid or a string.
        SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

        modelBuilder.Entity("Octopus.Observability.Models.ApplicationInstance", b =>
            {
                b.Property<Guid>("Id")
                    .HasColumnType("uniqueidentifier");

                // DataVersion is a rowversion that the database changes on every insert and
                // update. As a concurrency token it goes into the WHERE clause of each UPDATE and
                // DELETE. A write made with a stale value therefore affects no rows, and EF Core
                // raises a concurrency exception.
                b.Property<byte[]>("DataVersion")
                    .IsConcurrencyToken()
                    .IsRequired()
                    .ValueGeneratedOnAddOrUpdate()
                    .HasColumnType("rowversion");

                b.Property<string>("DeploymentStatus")
                    .IsRequired()
                    .HasColumnType("nvarchar(max)");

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

                // TenantId is the only optional column of the four in the unique index below.
                b.Property<string>("TenantId")
                    .HasColumnType("nvarchar(450)");

                b.HasKey("Id");

                // The filter leaves rows with a NULL TenantId out of the index. Uniqueness of
                // SpaceId, ProjectId, TenantId and EnvironmentId is therefore enforced only for
                // rows that have a tenant, and two untenanted rows with the same space, project
                // and environment are both accepted.
                b.HasIndex("SpaceId", "ProjectId", "TenantId", "EnvironmentId")
                    .IsUnique()
                    .HasFilter("[TenantId] IS NOT NULL");

                b.ToTable("ApplicationInstances", "Observability");
            });

        // AppliedKubernetesMonitoredResource is the root of a table-per-hierarchy mapping: it and
        // its derived types share one table and are told apart by the discriminator column. Its
        // key, DesiredResourceId, is also the foreign key to DesiredResource, which makes that
        // relationship one-to-one.
        modelBuilder.Entity("Octopus.Observability.Models.AppliedKubernetesMonitoredResource", b =>
            {
                b.Property<Guid>("DesiredResourceId")
                    .HasColumnType("uniqueidentifier");

                b.Property<Guid>("ApplicationInstanceId")
                    .HasColumnType("uniqueidentifier");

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

                b.Property<string>("MachineId")
                    .IsRequired()
                    .HasMaxLength(50)
                    .HasColumnType("nvarchar(50)");

                b.HasKey("DesiredResourceId");

                b.HasIndex("ApplicationInstanceId");

                b.ToTable("AppliedKubernetesMonitoredResources", "Observability");

                // Rows with this discriminator value load as the base type. The derived types
                // below use "KnownKubernetesMonitoredResource", "Unknown", "Missing" and
                // "Present", so the model maps five discriminator values in all.
                b.HasDiscriminator<string>("AppliedKubernetesMonitoredResourceType").HasValue("AppliedKubernetesMonitoredResource");

                // All types of the hierarchy live in the one table. A column belonging only to a
                // derived type, such as Name or KubernetesNamespace, is NULL for rows of the other
                // types, even where the property is required on its own type.
                b.UseTphMappingStrategy();
            });

        // ChildKubernetesMonitoredResource has no single-column key: a row is identified by
        // ApplicationInstanceId, MachineId and SqlResourceKey together. ParentResourceId and
        // RootParentResourceId are plain Guid columns with no relationship configured here, so the
        // database does not check that they refer to an existing row.
        modelBuilder.Entity("Octopus.Observability.Models.ChildKubernetesMonitoredResource", b =>
            {
                b.Property<Guid>("ApplicationInstanceId")
                    .HasColumnType("uniqueidentifier");

                b.Property<string>("MachineId")
                    .HasMaxLength(50)
                    .HasColumnType("nvarchar(50)");

                // varchar(1015) holds at most 1015 bytes. Together with the 16-byte Guid and the
                // 100-byte nvarchar(50) MachineId, the composite key is at most 16 + 100 + 1015 =
                // 1131 bytes, within SQL Server's 1700-byte limit for a nonclustered index key.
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

                b.Property<string>("Name")
                    .IsRequired()
                    .HasMaxLength(253)
                    .IsUnicode(false)
                    .HasColumnType("varchar(253)");

                // This matches the NOT NULL column Up produces: a Guid property without a nullable
                // marker maps to a required column.
                b.Property<Guid>("ParentResourceId")
                    .HasColumnType("uniqueidentifier");

                // This is the column Up adds. Like ParentResourceId, it is a required Guid with no
                // relationship configured.
                b.Property<Guid>("RootParentResourceId")
                    .HasColumnType("uniqueidentifier");

                b.HasKey("ApplicationInstanceId", "MachineId", "SqlResourceKey");

                // The primary key is declared nonclustered because SQL Server allows only one
                // clustered index per table, and that role goes to the index on
                // ApplicationInstanceId and MachineId. As a result, rows are stored in order of
                // instance and machine rather than in order of the full key.
                SqlServerKeyBuilderExtensions.IsClustered(b.HasKey("ApplicationInstanceId", "MachineId", "SqlResourceKey"), false);

                b.HasIndex("ApplicationInstanceId", "MachineId");

                // This clustered index is not unique. SQL Server adds a hidden uniquifier to rows
                // that share the same ApplicationInstanceId and MachineId.
                SqlServerIndexBuilderExtensions.IsClustered(b.HasIndex("ApplicationInstanceId", "MachineId"), true);

                b.ToTable("ChildKubernetesMonitoredResources", "Observability");
            });

        // Each DesiredResource has its own Guid key and belongs to one ApplicationInstance;
        // DeploymentId gets a separate index.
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

                b.HasIndex("DeploymentId");

                b.ToTable("DesiredResources", "Observability");
            });

        // KnownKubernetesMonitoredResource adds Name and KubernetesNamespace to the shared table.
        // Name is required for this type, but because the same table stores base and Unknown rows,
        // the column itself allows NULL in the database.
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

        modelBuilder.Entity("Octopus.Observability.Models.UnknownKubernetesMonitoredResource", b =>
            {
                b.HasBaseType("Octopus.Observability.Models.AppliedKubernetesMonitoredResource");

                // Like Missing and Present, this type stores a short discriminator value. Only the
                // base and Known types store their full type names.
                b.HasDiscriminator().HasValue("Unknown");
            });

        modelBuilder.Entity("Octopus.Observability.Models.MissingKubernetesMonitoredResource", b =>
            {
                b.HasBaseType("Octopus.Observability.Models.KnownKubernetesMonitoredResource");

                b.HasDiscriminator().HasValue("Missing");
            });

        // PresentKubernetesMonitoredResource is the only type in the hierarchy with an Id
        // property, so the Id column is NULL for rows of every other type.
        modelBuilder.Entity("Octopus.Observability.Models.PresentKubernetesMonitoredResource", b =>
            {
                b.HasBaseType("Octopus.Observability.Models.KnownKubernetesMonitoredResource");

                b.Property<Guid>("Id")
                    .HasColumnType("uniqueidentifier");

                b.HasDiscriminator().HasValue("Present");
            });

        modelBuilder.Entity("Octopus.Observability.Models.AppliedKubernetesMonitoredResource", b =>
            {
                // Restrict means the database refuses to delete an ApplicationInstance while any
                // applied-resource row still references it; those rows are not deleted
                // automatically.
                b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                    .WithMany()
                    .HasForeignKey("ApplicationInstanceId")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();

                // Restrict blocks deleting a DesiredResource while its applied row exists.
                // DesiredResource rows themselves cascade from ApplicationInstance further down,
                // so deleting an instance also fails while applied rows remain.
                b.HasOne("Octopus.Observability.Models.DesiredResource", null)
                    .WithOne()
                    .HasForeignKey("Octopus.Observability.Models.AppliedKubernetesMonitoredResource", "DesiredResourceId")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();

                // HealthStatus is an owned type stored in the owner's table and keyed by the
                // owner's key. By EF Core convention its columns are named with a HealthStatus_
                // prefix, which keeps its Code and Message apart from those of SyncStatus in the
                // same table.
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

                // Because both owned navigations are required, their Code and Message columns stay
                // NOT NULL in the shared table; an optional owned type would make them nullable.
                b.Navigation("HealthStatus")
                    .IsRequired();

                b.Navigation("SyncStatus")
                    .IsRequired();
            });

        modelBuilder.Entity("Octopus.Observability.Models.ChildKubernetesMonitoredResource", b =>
            {
                b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                    .WithMany()
                    .HasForeignKey("ApplicationInstanceId")
                    .OnDelete(DeleteBehavior.Restrict)
                    .IsRequired();

                // The child's owned types repeat all three key columns of their owner. An owned
                // type sharing a table uses the owner's full primary key as both its own key and
                // its foreign key.
                b.OwnsOne("Octopus.Observability.Models.GroupVersionKind", "GroupVersionKind", b1 =>
                    {
                        b1.Property<Guid>("ChildKubernetesMonitoredResourceApplicationInstanceId")
                            .HasColumnType("uniqueidentifier");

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

                b.Navigation("GroupVersionKind")
                    .IsRequired();

                b.Navigation("HealthStatus")
                    .IsRequired();
            });

        // This relationship cascades: deleting an ApplicationInstance deletes its DesiredResource
        // rows, unlike the Restrict relationships on the applied and child tables.
        modelBuilder.Entity("Octopus.Observability.Models.DesiredResource", b =>
            {
                // WithMany("DesiredResources") names the collection navigation on
                // ApplicationInstance, which is registered at the end of the method. The other
                // relationships to ApplicationInstance have no navigation.
                b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                    .WithMany("DesiredResources")
                    .HasForeignKey("ApplicationInstanceId")
                    .OnDelete(DeleteBehavior.Cascade)
                    .IsRequired();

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

        // This GroupVersionKind is owned by the derived Known type, so its columns also live in
        // AppliedKubernetesMonitoredResources and are NULL for rows whose type is outside Known.
        modelBuilder.Entity("Octopus.Observability.Models.KnownKubernetesMonitoredResource", b =>
            {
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

                        // EF Core adds this shadow property because every entity type sharing a
                        // table must carry the table's concurrency token. It maps to the same
                        // DataVersion rowversion column, so a change to GroupVersionKind alone is
                        // still checked against the row's version.
                        b1.Property<byte[]>("_TableSharingConcurrencyTokenConvention_DataVersion")
                            .IsConcurrencyToken()
                            .IsRequired()
                            .ValueGeneratedOnAddOrUpdate()
                            .HasColumnType("rowversion")
                            .HasColumnName("DataVersion");

                        b1.HasKey("KnownKubernetesMonitoredResourceDesiredResourceId");

                        b1.ToTable("AppliedKubernetesMonitoredResources", "Observability");

                        b1.WithOwner()
                            .HasForeignKey("KnownKubernetesMonitoredResourceDesiredResourceId");
                    });

                b.Navigation("GroupVersionKind")
                    .IsRequired();
            });

        // Registers ApplicationInstance.DesiredResources as the inverse of the cascade
        // relationship configured on DesiredResource, so an instance can load its desired
        // resources through that collection.
        modelBuilder.Entity("Octopus.Observability.Models.ApplicationInstance", b =>
            {
                b.Navigation("DesiredResources");
            });
    }
}
