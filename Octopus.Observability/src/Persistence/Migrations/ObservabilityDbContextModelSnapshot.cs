#pragma warning disable 1591

using Microsoft.EntityFrameworkCore;

namespace Octopus.Observability.Persistence.Migrations
{
    /// <summary>
    /// Links this snapshot to ObservabilityDbContext; the migration tooling finds the snapshot for
    /// a context through this attribute.
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(global::Octopus.Observability.Persistence.ObservabilityDbContext))]
    class ObservabilityDbContextModelSnapshot : global::Microsoft.EntityFrameworkCore.Infrastructure.ModelSnapshot
    {
        /// <summary>
        /// Builds the model from strings rather than from entity classes: every entity, property
        /// and CLR type is named as text, so renaming a model class leaves this method unchanged.
        /// Adding a migration rewrites the body to match the model at that point.
        /// </summary>
        protected override void BuildModel(global::Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // Tables without an explicit schema go into Observability. 128 is SQL Server's
            // identifier length, and EF uses it when shortening generated names of keys, indexes
            // and constraints that would otherwise be longer.
            modelBuilder
                .HasDefaultSchema("Observability")
                .HasAnnotation("ProductVersion", "8.0.20")
                .HasAnnotation("Relational:MaxIdentifierLength", 128);

            // Sets the SQL Server default under which integer keys become IDENTITY columns.
            global::Microsoft.EntityFrameworkCore.SqlServerModelBuilderExtensions.UseIdentityColumns(modelBuilder);

            // Top-level record that desired, applied and child resources all point to through
            // their ApplicationInstanceId columns.
            modelBuilder.Entity("Octopus.Observability.Models.ApplicationInstance", b =>
            {
                b.Property<global::System.Guid>("Id")
                    .HasColumnType("uniqueidentifier");

                // SQL Server writes a new rowversion on every insert and update. As a concurrency
                // token, its original value goes into the WHERE clause of EF's UPDATE and DELETE;
                // if another writer changed the row in between, no row matches and SaveChanges
                // throws DbUpdateConcurrencyException. Every table below repeats this column.
                b.Property<byte[]>("DataVersion")
                    .IsConcurrencyToken()
                    .IsRequired()
                    .ValueGeneratedOnAddOrUpdate()
                    .HasColumnType("rowversion");

                b.Property<string>("DeploymentStatus")
                    .IsRequired()
                    .HasColumnType("nvarchar(max)");

                // EnvironmentId, ProjectId, SpaceId and TenantId are bounded to nvarchar(450)
                // rather than max because they form the unique index declared below, and a max
                // column cannot be an index key.
                b.Property<string>("EnvironmentId")
                    .IsRequired()
                    .HasColumnType("nvarchar(450)");

                b.Property<bool>("IsDeleting")
                    .HasColumnType("bit");

                b.Property<global::System.DateTimeOffset>("LastUpdated")
                    .HasColumnType("datetimeoffset");

                b.Property<string>("ProjectId")
                    .IsRequired()
                    .HasColumnType("nvarchar(450)");

                b.Property<string>("SpaceId")
                    .IsRequired()
                    .HasColumnType("nvarchar(450)");

                // TenantId is the only optional column of the four; the filter on the index below
                // decides how a null tenant is treated.
                b.Property<string>("TenantId")
                    .HasColumnType("nvarchar(450)");

                b.HasKey("Id");

                // Only rows with a tenant take part in this unique index. Two rows with the same
                // space, project and environment and tenant T1 collide. Two such rows whose
                // TenantId is null are both allowed, because the filter leaves them out of the
                // index altogether.
                b.HasIndex("SpaceId", "ProjectId", "TenantId", "EnvironmentId")
                    .IsUnique()
                    .HasFilter("[TenantId] IS NOT NULL");

                b.ToTable("ApplicationInstances", "Observability");
            });

            // Base row of the applied-resource hierarchy. Its key is the id of a desired resource,
            // so each desired resource has at most one applied row; the relationship declared
            // further down enforces that.
            modelBuilder.Entity("Octopus.Observability.Models.AppliedKubernetesMonitoredResource", b =>
            {
                b.Property<global::System.Guid>("DesiredResourceId")
                    .HasColumnType("uniqueidentifier");

                b.Property<global::System.Guid>("ApplicationInstanceId")
                    .HasColumnType("uniqueidentifier");

                // Discriminator column for this hierarchy. The longest value written to it,
                // "AppliedKubernetesMonitoredResource", is 34 characters and fits exactly, so a
                // subtype with a longer discriminator needs a wider column and a migration.
                b.Property<string>("AppliedKubernetesMonitoredResourceType")
                    .IsRequired()
                    .HasMaxLength(34)
                    .HasColumnType("nvarchar(34)");

                b.Property<byte[]>("DataVersion")
                    .IsConcurrencyToken()
                    .IsRequired()
                    .ValueGeneratedOnAddOrUpdate()
                    .HasColumnType("rowversion");

                b.Property<global::System.DateTimeOffset>("LastUpdated")
                    .HasColumnType("datetimeoffset");

                b.Property<global::System.Guid?>("OwnerId")
                    .HasColumnType("uniqueidentifier");

                b.Property<string>("ResourceSourceId")
                    .IsRequired()
                    .HasMaxLength(50)
                    .HasColumnType("nvarchar(50)");

                // Here ResourceSourceType is an ordinary required column, not a discriminator,
                // unlike the column of the same name on DesiredResources.
                b.Property<string>("ResourceSourceType")
                    .IsRequired()
                    .HasColumnType("nvarchar(max)");

                b.HasKey("DesiredResourceId");

                // Backs the ApplicationInstanceId foreign key declared below, so lookups by
                // instance and the delete check on an instance don't scan this table.
                b.HasIndex("ApplicationInstanceId");

                b.ToTable("AppliedKubernetesMonitoredResources", "Observability");

                // Known, Unknown, Missing and Present rows all share this single table. Columns
                // that only a subtype declares are nullable in the table, so rows of other
                // subtypes can leave them empty, even where the entity marks them required.
                b.HasDiscriminator<string>("AppliedKubernetesMonitoredResourceType").HasValue("AppliedKubernetesMonitoredResource");

                b.UseTphMappingStrategy();
            });

            // The key has three columns, and the Guid Id column declared below is not one of them.
            // ResourceSourceId is required by being part of the key, even without an IsRequired
            // call.
            modelBuilder.Entity("Octopus.Observability.Models.ChildKubernetesMonitoredResource", b =>
            {
                b.Property<global::System.Guid>("ApplicationInstanceId")
                    .HasColumnType("uniqueidentifier");

                b.Property<string>("ResourceSourceId")
                    .HasMaxLength(50)
                    .HasColumnType("nvarchar(50)");

                // SqlResourceKey is stored as single-byte varchar, so it takes at most 1015 bytes
                // instead of the 2030 it would take as nvarchar.
                b.Property<string>("SqlResourceKey")
                    .HasMaxLength(1015)
                    .IsUnicode(false)
                    .HasColumnType("varchar(1015)");

                b.Property<byte[]>("DataVersion")
                    .IsConcurrencyToken()
                    .IsRequired()
                    .ValueGeneratedOnAddOrUpdate()
                    .HasColumnType("rowversion");

                b.Property<global::System.Guid>("Id")
                    .HasColumnType("uniqueidentifier");

                b.Property<string>("KubernetesNamespace")
                    .HasMaxLength(253)
                    .IsUnicode(false)
                    .HasColumnType("varchar(253)");

                b.Property<global::System.DateTimeOffset>("LastUpdated")
                    .HasColumnType("datetimeoffset");

                b.Property<global::System.Guid?>("ManifestId")
                    .HasColumnType("uniqueidentifier");

                b.Property<string>("Name")
                    .IsRequired()
                    .HasMaxLength(253)
                    .IsUnicode(false)
                    .HasColumnType("varchar(253)");

                // ManifestId, ParentResourceId and RootParentResourceId are plain Guid columns. No
                // relationship is declared for them in this model, so no foreign key in the
                // database checks their values.
                b.Property<global::System.Guid>("ParentResourceId")
                    .HasColumnType("uniqueidentifier");

                b.Property<string>("ResourceSourceType")
                    .IsRequired()
                    .HasColumnType("nvarchar(max)");

                b.Property<global::System.Guid>("RootParentResourceId")
                    .HasColumnType("uniqueidentifier");

                b.HasKey("ApplicationInstanceId", "ResourceSourceId", "SqlResourceKey");

                // This index is not unique, because many children share one instance and source;
                // SQL Server adds a hidden uniquifier to rows of a non-unique clustered index.
                b.HasIndex("ApplicationInstanceId", "ResourceSourceId");

                // The primary key is made nonclustered and the pair index below clustered, so rows
                // are stored in instance-and-source order and reading every child of one source is
                // a single range scan. The key can span 16 + 100 + 1015 = 1131 bytes, which is
                // within SQL Server's 1700-byte limit for nonclustered keys but over its 900-byte
                // limit for clustered ones.
                global::Microsoft.EntityFrameworkCore.SqlServerKeyBuilderExtensions.IsClustered(b.HasKey("ApplicationInstanceId", "ResourceSourceId", "SqlResourceKey"), false);

                global::Microsoft.EntityFrameworkCore.SqlServerIndexBuilderExtensions.IsClustered(b.HasIndex("ApplicationInstanceId", "ResourceSourceId"), true);

                b.ToTable("ChildKubernetesMonitoredResources", "Observability");
            });

            // Base of the desired-resource hierarchy, stored in one table whose discriminator is
            // ResourceSourceType. The base value "DesiredResource" is 15 characters and also fits
            // the column.
            modelBuilder.Entity("Octopus.Observability.Models.DesiredResource", b =>
            {
                b.Property<global::System.Guid>("Id")
                    .HasColumnType("uniqueidentifier");

                b.Property<global::System.Guid>("ApplicationInstanceId")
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

                b.Property<global::System.DateTimeOffset>("LastUpdated")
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

                // Every discriminator value for DesiredResource has to fit in 21 characters.
                // "KubernetesMonitor" and "ArgoCDApplication" are 17.
                b.Property<string>("ResourceSourceType")
                    .IsRequired()
                    .HasMaxLength(21)
                    .HasColumnType("nvarchar(21)");

                b.HasKey("Id");

                b.ToTable("DesiredResources", "Observability");

                b.HasDiscriminator<string>("ResourceSourceType").HasValue("DesiredResource");

                b.UseTphMappingStrategy();
            });

            // Holds a patch body as raw bytes with no length limit. The nullable JsonPatchId
            // column on present resources has no foreign key to this table, so the database does
            // not tie the two rows together on insert or delete.
            modelBuilder.Entity("Octopus.Observability.Models.KubernetesJsonPatch", b =>
            {
                b.Property<global::System.Guid>("Id")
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

            // Same shape as the patch table, holding manifest bytes. The ManifestId columns on
            // child and present resources carry no foreign key to this table.
            modelBuilder.Entity("Octopus.Observability.Models.KubernetesManifest", b =>
            {
                b.Property<global::System.Guid>("Id")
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

            // Adds Name and KubernetesNamespace to the shared applied table. Name is required for
            // Known rows and for their subtypes Missing and Present, yet it is nullable in the
            // table because Unknown rows have no Name.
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

            // Unknown rows carry only the base columns, and their discriminator is the short value
            // "Unknown" rather than the class name.
            modelBuilder.Entity("Octopus.Observability.Models.UnknownKubernetesMonitoredResource", b =>
            {
                b.HasBaseType("Octopus.Observability.Models.AppliedKubernetesMonitoredResource");

                b.HasDiscriminator().HasValue("Unknown");
            });

            // Adds no columns; an ArgoCD desired resource is told apart only by its discriminator
            // value.
            modelBuilder.Entity("Octopus.Observability.Models.ArgoCDDesiredResource", b =>
            {
                b.HasBaseType("Octopus.Observability.Models.DesiredResource");

                b.HasDiscriminator().HasValue("ArgoCDApplication");
            });

            modelBuilder.Entity("Octopus.Observability.Models.KubernetesDesiredResource", b =>
            {
                b.HasBaseType("Octopus.Observability.Models.DesiredResource");

                // DeploymentId is required on this subtype but nullable in DesiredResources, since
                // ArgoCD rows have none.
                b.Property<string>("DeploymentId")
                    .IsRequired()
                    .HasMaxLength(50)
                    .HasColumnType("nvarchar(50)");

                // Both indexes are created on the shared DesiredResources table even though only
                // this subtype declares them; the first backs the cascade relationship to
                // ApplicationInstance below.
                b.HasIndex("ApplicationInstanceId");

                b.HasIndex("DeploymentId");

                b.HasDiscriminator().HasValue("KubernetesMonitor");
            });

            modelBuilder.Entity("Octopus.Observability.Models.MissingKubernetesMonitoredResource", b =>
            {
                b.HasBaseType("Octopus.Observability.Models.KnownKubernetesMonitoredResource");

                b.HasDiscriminator().HasValue("Missing");
            });

            modelBuilder.Entity("Octopus.Observability.Models.PresentKubernetesMonitoredResource", b =>
            {
                b.HasBaseType("Octopus.Observability.Models.KnownKubernetesMonitoredResource");

                // Present adds a Guid Id, JsonPatchId and ManifestId. Id is non-nullable on the
                // entity but, like every subtype column, nullable in the shared table.
                b.Property<global::System.Guid>("Id")
                    .HasColumnType("uniqueidentifier");

                b.Property<global::System.Guid?>("JsonPatchId")
                    .HasColumnType("uniqueidentifier");

                b.Property<global::System.Guid?>("ManifestId")
                    .HasColumnType("uniqueidentifier");

                b.HasDiscriminator().HasValue("Present");
            });

            modelBuilder.Entity("Octopus.Observability.Models.AppliedKubernetesMonitoredResource", b =>
            {
                // Both foreign keys here use Restrict, which SQL Server enforces as ON DELETE NO
                // ACTION. An instance, or a Kubernetes desired resource, that still has an applied
                // row cannot be deleted, so the applied rows have to go first.
                b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                    .WithMany()
                    .HasForeignKey("ApplicationInstanceId")
                    .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                    .IsRequired();

                // One-to-one through the primary key itself, with KubernetesDesiredResource as
                // principal. In the object model only that subtype pairs with an applied row, and
                // it pairs with at most one.
                b.HasOne("Octopus.Observability.Models.KubernetesDesiredResource", null)
                    .WithOne()
                    .HasForeignKey("Octopus.Observability.Models.AppliedKubernetesMonitoredResource", "DesiredResourceId")
                    .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                    .IsRequired();

                // HealthStatus is an owned value stored in the owner's own row, not in a separate
                // table. Its key is a shadow copy of the owner's DesiredResourceId, and its Code
                // and Message become columns prefixed with the navigation name, such as
                // HealthStatus_Code.
                b.OwnsOne("Octopus.Observability.Models.HealthStatus", "HealthStatus", b1 =>
                {
                    b1.Property<global::System.Guid>("AppliedKubernetesMonitoredResourceDesiredResourceId")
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

                // SyncStatus is folded into the same row in the same way, which adds a second Code
                // and Message pair.
                b.OwnsOne("Octopus.Observability.Models.SyncStatus", "SyncStatus", b1 =>
                {
                    b1.Property<global::System.Guid>("AppliedKubernetesMonitoredResourceDesiredResourceId")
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

                // Both owned values are required: an applied resource cannot be saved without
                // them, and their Code and Message columns are non-nullable.
                b.Navigation("HealthStatus")
                    .IsRequired();

                b.Navigation("SyncStatus")
                    .IsRequired();
            });

            modelBuilder.Entity("Octopus.Observability.Models.ChildKubernetesMonitoredResource", b =>
            {
                // Child rows reference their instance with Restrict, so deleting an
                // ApplicationInstance fails while any child row still points at it.
                b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                    .WithMany()
                    .HasForeignKey("ApplicationInstanceId")
                    .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Restrict)
                    .IsRequired();

                // The owned key repeats all three parts of the owner's composite key, with the
                // same column types, because owned values in the owner's table are matched by the
                // owner's full key.
                b.OwnsOne("Octopus.Observability.Models.GroupVersionKind", "GroupVersionKind", b1 =>
                {
                    b1.Property<global::System.Guid>("ChildKubernetesMonitoredResourceApplicationInstanceId")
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

                // Same owned HealthStatus type as on applied resources, here keyed by the
                // three-part key; child resources have no SyncStatus.
                b.OwnsOne("Octopus.Observability.Models.HealthStatus", "HealthStatus", b1 =>
                {
                    b1.Property<global::System.Guid>("ChildKubernetesMonitoredResourceApplicationInstanceId")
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
                // GroupVersionKind on desired resources is folded into DesiredResources and is
                // required for every subtype.
                b.OwnsOne("Octopus.Observability.Models.GroupVersionKind", "GroupVersionKind", b1 =>
                {
                    b1.Property<global::System.Guid>("DesiredResourceId")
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
                // On Known rows GroupVersionKind lives in the shared applied table. Unknown rows
                // have no GroupVersionKind, so its columns are nullable there.
                b.OwnsOne("Octopus.Observability.Models.GroupVersionKind", "GroupVersionKind", b1 =>
                {
                    b1.Property<global::System.Guid>("KnownKubernetesMonitoredResourceDesiredResourceId")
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

                    // This shadow property maps onto the row's existing DataVersion column rather
                    // than adding a new one, so writes that touch only the owned part still carry
                    // the owner's rowversion check.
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

            modelBuilder.Entity("Octopus.Observability.Models.KubernetesDesiredResource", b =>
            {
                // Unlike the applied and child tables, Kubernetes desired resources cascade:
                // deleting an ApplicationInstance deletes them with it. The Restrict keys from
                // applied rows block that cascade, so a workable delete order is applied rows and
                // child rows first, then the instance.
                b.HasOne("Octopus.Observability.Models.ApplicationInstance", null)
                    .WithMany("DesiredResources")
                    .HasForeignKey("ApplicationInstanceId")
                    .OnDelete(global::Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();
            });

            modelBuilder.Entity("Octopus.Observability.Models.ApplicationInstance", b =>
            {
                // Names the collection on ApplicationInstance. It holds only
                // KubernetesDesiredResource entities, because the relationship above is declared
                // from that subtype.
                b.Navigation("DesiredResources");
            });
#pragma warning restore 612, 618
        }
    }
}
#pragma warning restore 1591
