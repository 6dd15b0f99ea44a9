/*
 * Adds a required integer DeploymentStatus column to the Observability.ApplicationInstances table,
 * and removes it again when rolled back. Up and Down make the schema change. BuildTargetModel
 * describes the whole entity model as it stands once Up has run. That model covers application
 * instances, the desired Kubernetes resources recorded for them, the applied resources tracked
 * against each desired resource, and child resources keyed by instance and machine. Status and
 * Group/Version/Kind values are owned parts stored in their owner's table rather than in tables of
 * their own.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Octopus.Observability.Persistence.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ObservabilityDbContext))]
    [Migration("20250204043925_AddAppInstanceDeploymentStatus")]
    public class AddAppInstanceDeploymentStatus : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is NOT NULL, so it needs a default for rows that already exist. Every
            // existing instance gets 0, and any new row inserted without a value also gets 0.
            migrationBuilder.AddColumn<int>(
                name: "DeploymentStatus",
                schema: "Observability",
                table: "ApplicationInstances",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back drops the column and every stored status with it. Running Up again
            // brings every row back at 0.
            migrationBuilder.DropColumn(
                name: "DeploymentStatus",
                schema: "Observability",
                table: "ApplicationInstances");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // All tables default to the Observability schema. The 128-character limit is the SQL
            // Server identifier length; EF shortens generated key, index and constraint names to
            // fit it.
            modelBuilder
                .HasDefaultSchema("Observability")
                .HasAnnotation("ProductVersion", "8.0.10")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // Makes SQL Server identity columns the model-wide value-generation strategy for
            // integer keys.
            SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            // Application instance: one row per combination of space, project, tenant and
            // environment, keyed by a Guid.
            modelBuilder.Entity("Octopus.Observability.Models.ApplicationInstance", b =>
                {
                    b.Property<Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    // A rowversion column is set by SQL Server on every insert and update. As a
                    // concurrency token, EF puts the value it read into the WHERE clause of each
                    // UPDATE or DELETE. If another writer changed the row first, zero rows match
                    // and SaveChanges throws a concurrency exception instead of overwriting that
                    // change.
                    b.Property<byte[]>("DataVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    // Stored as a plain int, so the meaning of each number lives in the code that
                    // reads it. New or migrated rows start at 0, the default from Up.
                    b.Property<int>("DeploymentStatus")
                        .HasColumnType("int");

                    // nvarchar(450) keeps each of these string columns usable as an index key: 450
                    // Unicode characters take at most 900 bytes.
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

                    // TenantId is the only identifying column that may be null.
                    b.Property<string>("TenantId")
                        .HasColumnType("nvarchar(450)");

                    b.HasKey("Id");

                    // Uniqueness holds only for rows with a TenantId, because the filter leaves
                    // null-tenant rows out of the index. Two instances with the same space,
                    // project and environment and no tenant are therefore not rejected by this
                    // index.
                    b.HasIndex("SpaceId", "ProjectId", "TenantId", "EnvironmentId")
                        .IsUnique()
                        .HasFilter("[TenantId] IS NOT NULL");

                    b.ToTable("ApplicationInstances", "Observability");
                });

            // Applied resource: the tracked state of one desired resource. It is keyed by that
            // resource's Id, so each desired resource has at most one applied row.
            modelBuilder.Entity("Octopus.Observability.Models.AppliedKubernetesMonitoredResource", b =>
                {
                    b.Property<Guid>("DesiredResourceId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<Guid>("ApplicationInstanceId")
                        .HasColumnType("uniqueidentifier");

                    // This int column is also the discriminator for the type hierarchy declared
                    // below. The value in a row decides which subtype EF materializes.
                    b.Property<int>("AppliedKubernetesMonitoredResourceType")
                        .HasColumnType("int");

                    b.Property<byte[]>("DataVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    b.Property<DateTimeOffset>("LastUpdated")
                        .HasColumnType("datetimeoffset");

                    // MachineId is capped at 50 characters, the same width the other machine
                    // columns use.
                    b.Property<string>("MachineId")
                        .IsRequired()
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    b.HasKey("DesiredResourceId");

                    b.HasIndex("ApplicationInstanceId");

                    b.ToTable("AppliedKubernetesMonitoredResources", "Observability");

                    // All subtypes share this single table (table-per-hierarchy). Columns that
                    // belong to only some subtypes must be nullable in the table, because rows of
                    // the other subtypes leave them empty.
                    b.HasDiscriminator<int>("AppliedKubernetesMonitoredResourceType");

                    b.UseTphMappingStrategy();
                });

            // Child resource: keyed by instance, machine and a string key rather than by its Guid
            // Id. The same resource can therefore be recorded once per machine within an instance.
            modelBuilder.Entity("Octopus.Observability.Models.ChildKubernetesMonitoredResource", b =>
                {
                    b.Property<Guid>("ApplicationInstanceId")
                        .HasColumnType("uniqueidentifier");

                    b.Property<string>("MachineId")
                        .HasMaxLength(50)
                        .HasColumnType("nvarchar(50)");

                    // varchar stores one byte per character. The full primary key takes up to 16 +
                    // 100 + 1015 = 1131 bytes: the Guid, then 50 Unicode characters at two bytes
                    // each, then the key string.
                    b.Property<string>("SqlResourceKey")
                        .HasMaxLength(1015)
                        .IsUnicode(false)
                        .HasColumnType("varchar(1015)");

                    b.Property<byte[]>("DataVersion")
                        .IsConcurrencyToken()
                        .IsRequired()
                        .ValueGeneratedOnAddOrUpdate()
                        .HasColumnType("rowversion");

                    // Id is an ordinary column here and has no uniqueness constraint of its own.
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

                    // ParentResourceId is optional. The model shown configures no relationship for
                    // it, so the database does not check it against any table.
                    b.Property<Guid?>("ParentResourceId")
                        .HasColumnType("uniqueidentifier");

                    b.HasKey("ApplicationInstanceId", "MachineId", "SqlResourceKey");

                    // The wide composite primary key is made nonclustered, which frees the single
                    // clustered index for the narrower key below.
                    SqlServerKeyBuilderExtensions.IsClustered(b.HasKey("ApplicationInstanceId", "MachineId", "SqlResourceKey"), false);

                    b.HasIndex("ApplicationInstanceId", "MachineId");

                    // Clustering on instance and machine stores all child rows for one machine of
                    // one instance next to each other. A lookup or range scan by that pair then
                    // reads them together.
                    SqlServerIndexBuilderExtensions.IsClustered(b.HasIndex("ApplicationInstanceId", "MachineId"));

                    b.ToTable("ChildKubernetesMonitoredResources", "Observability");
                });

            // Desired resource: one row per Kubernetes object a deployment is meant to produce for
            // an instance.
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

                    // Indexed below, so all desired resources written by one deployment can be
                    // found without scanning the table.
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

                    // 253 characters matches the limit Kubernetes puts on object names.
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

            // Known resources are those with a namespace and name. They have no discriminator
            // value of their own, so rows are only ever one of their subtypes.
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
                });

            // Discriminator 0 is a resource whose identity is not recorded. It carries only the
            // base columns.
            modelBuilder.Entity("Octopus.Observability.Models.UnknownKubernetesMonitoredResource", b =>
                {
                    b.HasBaseType("Octopus.Observability.Models.AppliedKubernetesMonitoredResource");

                    b.HasDiscriminator().HasValue(0);
                });

            // Discriminator 1 is a known resource that was looked for and is absent.
            modelBuilder.Entity("Octopus.Observability.Models.MissingKubernetesMonitoredResource", b =>
                {
                    b.HasBaseType("Octopus.Observability.Models.KnownKubernetesMonitoredResource");

                    b.HasDiscriminator().HasValue(1);
                });

            // Discriminator 2 is a present resource, which adds its own Id. In the shared table
            // that Id column stays empty for every other discriminator value.
            modelBuilder.Entity("Octopus.Observability.Models.PresentKubernetesMonitoredResource", b =>
                {
                    b.HasBaseType("Octopus.Observability.Models.KnownKubernetesMonitoredResource");

                    b.Property<Guid>("Id")
                        .HasColumnType("uniqueidentifier");

                    b.HasDiscriminator().HasValue(2);
                });

            // Relationships for the applied hierarchy. Restrict on both links means the database
            // refuses to delete an instance or a desired resource while an applied row still
            // points at it; those rows must be removed first.
            modelBuilder.Entity("Octopus.Observability.Models.AppliedKubernetesMonitoredResource", b =>
                {
                    b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                        .WithMany()
                        .HasForeignKey("ApplicationInstanceId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    // The foreign key is the applied row's own primary key. This makes the link
                    // strictly one-to-one with the desired resource.
                    b.HasOne("Octopus.Observability.Models.DesiredResource", null)
                        .WithOne()
                        .HasForeignKey("Octopus.Observability.Models.AppliedKubernetesMonitoredResource", "DesiredResourceId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    // Status is owned and split into the applied table. Its key and foreign key
                    // are the owner's DesiredResourceId, so it has no identity apart from its
                    // owner. Its columns sit beside the owner's under prefixed names such as
                    // Status_Message.
                    b.OwnsOne("Octopus.Observability.Models.ResourceStatus", "Status", b1 =>
                        {
                            b1.Property<Guid>("AppliedKubernetesMonitoredResourceDesiredResourceId")
                                .HasColumnType("uniqueidentifier");

                            b1.Property<string>("Message")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b1.Property<int>("StatusCode")
                                .HasColumnType("int");

                            b1.HasKey("AppliedKubernetesMonitoredResourceDesiredResourceId");

                            b1.ToTable("AppliedKubernetesMonitoredResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("AppliedKubernetesMonitoredResourceDesiredResourceId");
                        });

                    // SyncStatus follows the same pattern as Status in the same table. Its
                    // separate prefix keeps its Message column from clashing with the Status
                    // message.
                    b.OwnsOne("Octopus.Observability.Models.SyncStatus", "SyncStatus", b1 =>
                        {
                            b1.Property<Guid>("AppliedKubernetesMonitoredResourceDesiredResourceId")
                                .HasColumnType("uniqueidentifier");

                            b1.Property<string>("Message")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b1.Property<int>("SyncStatusCode")
                                .HasColumnType("int");

                            b1.HasKey("AppliedKubernetesMonitoredResourceDesiredResourceId");

                            b1.ToTable("AppliedKubernetesMonitoredResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("AppliedKubernetesMonitoredResourceDesiredResourceId");
                        });

                    // Both owned parts are required, so every applied row must carry a Status and
                    // a SyncStatus when it is saved.
                    b.Navigation("Status")
                        .IsRequired();

                    b.Navigation("SyncStatus")
                        .IsRequired();
                });

            modelBuilder.Entity("Octopus.Observability.Models.ChildKubernetesMonitoredResource", b =>
                {
                    // Child rows also block deletion of their instance, because this relationship
                    // uses Restrict.
                    b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                        .WithMany()
                        .HasForeignKey("ApplicationInstanceId")
                        .OnDelete(DeleteBehavior.Restrict)
                        .IsRequired();

                    // Owned parts of a child resource reuse all three parts of the child's
                    // composite key. The column types must match the owner's key exactly: 16-byte
                    // Guid, nvarchar(50) and varchar(1015).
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

                    b.OwnsOne("Octopus.Observability.Models.ResourceStatus", "Status", b1 =>
                        {
                            b1.Property<Guid>("ChildKubernetesMonitoredResourceApplicationInstanceId")
                                .HasColumnType("uniqueidentifier");

                            b1.Property<string>("ChildKubernetesMonitoredResourceMachineId")
                                .HasColumnType("nvarchar(50)");

                            b1.Property<string>("ChildKubernetesMonitoredResourceSqlResourceKey")
                                .HasColumnType("varchar(1015)");

                            b1.Property<string>("Message")
                                .IsRequired()
                                .HasColumnType("nvarchar(max)");

                            b1.Property<int>("StatusCode")
                                .HasColumnType("int");

                            b1.HasKey("ChildKubernetesMonitoredResourceApplicationInstanceId", "ChildKubernetesMonitoredResourceMachineId", "ChildKubernetesMonitoredResourceSqlResourceKey");

                            b1.ToTable("ChildKubernetesMonitoredResources", "Observability");

                            b1.WithOwner()
                                .HasForeignKey("ChildKubernetesMonitoredResourceApplicationInstanceId", "ChildKubernetesMonitoredResourceMachineId", "ChildKubernetesMonitoredResourceSqlResourceKey");
                        });

                    b.Navigation("GroupVersionKind")
                        .IsRequired();

                    b.Navigation("Status")
                        .IsRequired();
                });

            // Cascade here means deleting an instance deletes its desired resources. The Restrict
            // links from applied and child rows still stop that delete while any of them exist.
            // This is also the only one of the instance's relationships that has a navigation,
            // named DesiredResources.
            modelBuilder.Entity("Octopus.Observability.Models.DesiredResource", b =>
                {
                    b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                        .WithMany("DesiredResources")
                        .HasForeignKey("ApplicationInstanceId")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    // The Group/Version/Kind of the desired object is stored as three required
                    // varchar columns inside the desired resources table.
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
                    // Known resources keep their own Group/Version/Kind in the applied table.
                    // Unknown rows, which lack one, leave these columns empty.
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

                            // This shadow property maps onto the table's existing DataVersion
                            // column instead of adding a new one. Changes made only to the owned
                            // Group/Version/Kind are then still checked against the shared row
                            // version.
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

            // Exposes the collection side of the desired resources relationship. Code can reach
            // desired resources from an instance, but not applied or child rows, because those
            // links declare no navigation.
            modelBuilder.Entity("Octopus.Observability.Models.ApplicationInstance", b =>
                {
                    b.Navigation("DesiredResources");
                });
#pragma warning restore 612, 618
        }
    }
}
