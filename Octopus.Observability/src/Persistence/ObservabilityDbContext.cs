/*
 * Maps the observability models onto EF Core tables in the Observability schema. Conventions
 * convert every Instant through InstantValueConverter, store every enum as its name string, and
 * install tiny type and reference collection converters. OnModelCreating sets keys and row
 * versions, and stores Kubernetes group, version, kind, name and namespace as non-Unicode columns
 * of at most 253 characters. It also sets up two discriminator hierarchies and restrict-delete
 * links to ApplicationInstance. Manifests and JSON patches are written through a compressed
 * encrypted converter that uses the master key encryption taken from the options at construction,
 * and disposal untracks the context from the optional tracker.
 */
using System;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NodaTime;
using Octopus.Core.Persistence;
using Octopus.Core.Persistence.Database;
using Octopus.Core.Persistence.Database.ValueConverters;
using Octopus.Core.RelationalStorage;
using Octopus.Core.Security.MasterKey;
using Octopus.Observability.Models;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

// ReSharper disable once CheckNamespace
namespace Octopus.Observability.Persistence;

public class ObservabilityDbContext : DbContext
{
    /// <summary>
    /// Length cap shared by every group, version, kind, name and namespace column configured below.
    /// </summary>
    private const int KubernetesCommonCharacterLimit = 253;
    /// <summary>
    /// Column length of SqlResourceKey, which is part of the primary key of
    /// ChildKubernetesMonitoredResource.
    /// </summary>
    private const int SqlResourceKeyLength = 1015;
    private readonly DbContextOptions options;
    /// <summary>
    /// Null when the context is built without a tracker, as the design-time factory does; Dispose
    /// skips untracking then.
    /// </summary>
    private readonly DbContextTracker dbContextTracker;
    private readonly IMasterKeyEncryption masterKeyEncryption;

    public ObservabilityDbContext(DbContextOptions options, DbContextTracker dbContextTracker = null) : base(options)
    {
        // The encryption is read here, not in OnModelCreating, because the manifest and patch
        // converters need it; options without the extension fail at once with
        // InvalidOperationException.
        this.masterKeyEncryption = options.FindExtension<MasterKeyEncryptionOptionsExtension>()?.MasterKeyEncryption
                                   ?? throw new InvalidOperationException("Master key encryption missing");

        // Kept so OnModelCreating can pass the same options to ConfigureMasterKeyEncryption.
        this.options = options;
        this.dbContextTracker = dbContextTracker;
    }

    /// <summary>
    /// Member names become discriminator strings through ToString, so renaming a member changes the
    /// value written to and matched in the database.
    /// </summary>
    public enum AppliedKubernetesMonitoredResourceType
    {
        Unknown,
        Missing,
        Present
    }

    public DbSet<ApplicationInstance> ApplicationInstances { get; set; } = null!;
    public DbSet<DesiredResource> DesiredResources { get; set; } = null!;
    public DbSet<ChildKubernetesMonitoredResource> ChildKubernetesMonitoredResources { get; set; } = null!;
    public DbSet<AppliedKubernetesMonitoredResource> AppliedKubernetesMonitoredResources { get; set; } = null!;
    public DbSet<PresentKubernetesMonitoredResource> PresentKubernetesMonitoredResources { get; set; } = null!;
    public DbSet<KubernetesManifest> KubernetesManifests { get; set; } = null!;
    public DbSet<KubernetesJsonPatch> KubernetesJsonPatches { get; set; } = null!;

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        base.OnConfiguring(optionsBuilder);
    }

    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        configurationBuilder.Properties(typeof(Instant))
            .HaveConversion(typeof(InstantValueConverter));
        // Enums are saved by name, so reordering enum members leaves stored rows valid while
        // renaming them does not.
        configurationBuilder.Properties<Enum>()
            .HaveConversion<string>();

        // Both installers get the same tiny type list, so single ids and collections of ids
        // convert alike.
        var tinyTypeIdTypes = DocumentTypeExtensionMethods.TinyTypeIdTypes;
        TinyTypeValueConverterInstaller.Install(configurationBuilder, tinyTypeIdTypes);
        ReferenceCollectionValueConverterInstaller.Install(configurationBuilder, tinyTypeIdTypes);
    }
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Every table configured below lands in the Observability schema unless mapped elsewhere.
        modelBuilder.HasDefaultSchema("Observability");
        modelBuilder.ConfigureMasterKeyEncryption(this.options);

        // A row version is database-generated and acts as a concurrency token, so an update based
        // on a stale read fails instead of overwriting.
        modelBuilder.Entity<ApplicationInstance>()
            .Property(e => e.DataVersion)
            .IsRowVersion();
        
        modelBuilder.Entity<ApplicationInstance>(entity =>
        {
            entity.HasKey(e => e.Id);
            
            // At most one application instance may exist for each space, project, tenant and
            // environment combination.
            entity.HasIndex(e => new { 
                SpaceId = e.SpaceId, 
                ProjectId = e.ProjectId, 
                TenantId = e.TenantId, 
                EnvironmentId = e.EnvironmentId
                })
                .IsUnique();
        });

        modelBuilder.Entity<DesiredResource>()
            .Property(e => e.DataVersion)
            .IsRowVersion();
        
        modelBuilder.Entity<DesiredResource>(entity =>
        {
            entity.HasKey(e => e.Id);
            // Owned type: the group, version and kind values are stored as columns of the
            // DesiredResource table, not in a table of their own.
            entity.OwnsOne(e => e.GroupVersionKind, e =>
            {
                e.Property(gv => gv.Group).IsUnicode(false).HasMaxLength(KubernetesCommonCharacterLimit);
                e.Property(gv => gv.Version).IsUnicode(false).HasMaxLength(KubernetesCommonCharacterLimit);
                e.Property(gv => gv.Kind).IsUnicode(false).HasMaxLength(KubernetesCommonCharacterLimit);
            });
            entity.Property(e => e.Name).IsUnicode(false).HasMaxLength(KubernetesCommonCharacterLimit);
            entity.Property(e => e.KubernetesNamespace).IsUnicode(false).HasMaxLength(KubernetesCommonCharacterLimit);
            entity.Property(e => e.ResourceSourceId).HasMaxLength(50);
            // Both desired resource subtypes share one table; the ResourceSourceType column holds
            // "KubernetesMonitor" or "ArgoCDApplication" to pick the CLR type on load.
            entity.HasDiscriminator<string>("ResourceSourceType")
                .HasValue<KubernetesDesiredResource>("KubernetesMonitor")
                .HasValue<ArgoCDDesiredResource>("ArgoCDApplication");
        });
        // DeploymentId exists only on the Kubernetes subtype but lives in the shared table,
        // indexed for lookups by deployment.
        modelBuilder.Entity<KubernetesDesiredResource>(entity =>
        {
            entity.Property(e => e.DeploymentId).HasMaxLength(50);
            entity.HasIndex(e => e.DeploymentId);
            entity.Ignore(e => e.AttachmentReferences);
        });

        modelBuilder.Entity<ChildKubernetesMonitoredResource>(entity =>
        {
            entity.Property(e => e.DataVersion)
                .IsRowVersion();
            // The composite key is non-clustered so that the clustered index can follow instance
            // and source, keeping rows for one pair together; that index is non-unique because
            // many resources share a pair.
            entity.HasKey(e => new {e.ApplicationInstanceId, e.ResourceSourceId, e.SqlResourceKey})
                .IsClustered(false);
            entity.HasIndex(e => new {e.ApplicationInstanceId, e.ResourceSourceId})
                .IsUnique(false)
                .IsClustered();

            // Id is required yet not the key; rows are identified by instance, source and
            // SqlResourceKey.
            entity.Property(e => e.Id)
                .IsRequired();
            entity.OwnsOne(e => e.GroupVersionKind, e =>
            {
                e.Property(gv => gv.Group)
                    .IsUnicode(false)
                    .HasMaxLength(KubernetesCommonCharacterLimit);
                e.Property(gv => gv.Version)
                    .IsUnicode(false)
                    .HasMaxLength(KubernetesCommonCharacterLimit);
                e.Property(gv => gv.Kind)
                    .IsUnicode(false)
                    .HasMaxLength(KubernetesCommonCharacterLimit);
            });
            entity.OwnsOne(e => e.HealthStatus);
            entity.Property(e => e.Name)
                .IsUnicode(false)
                .HasMaxLength(KubernetesCommonCharacterLimit);
            entity.Property(e => e.KubernetesNamespace)
                .IsUnicode(false)
                .HasMaxLength(KubernetesCommonCharacterLimit);
            entity.Property(e => e.SqlResourceKey)
                .IsUnicode(false)
                .HasMaxLength(SqlResourceKeyLength)
                .IsRequired();
            entity.Property(e => e.ResourceSourceId)
                .HasMaxLength(50);
            // Relationship without navigation properties; Restrict makes deleting an
            // ApplicationInstance that still has child rows fail rather than cascade.
            entity.HasOne<ApplicationInstance>()
                .WithMany()
                .HasForeignKey(e => e.ApplicationInstanceId)
                .OnDelete(DeleteBehavior.Restrict);
            entity.Ignore(e => e.AttachmentReferences);
        });

        modelBuilder.Entity<AppliedKubernetesMonitoredResource>(entity =>
        {
            // Keyed by the desired resource's id, giving at most one applied state per desired
            // resource.
            entity.HasKey(e => e.DesiredResourceId);
            entity.OwnsOne(e => e.HealthStatus);
            entity.OwnsOne(e => e.SyncStatus);
            entity.Property(e => e.ResourceSourceId).HasMaxLength(50);
            entity.Property(e => e.DataVersion).IsRowVersion();
            entity.HasOne<ApplicationInstance>()
                .WithMany()
                .HasForeignKey(e => e.ApplicationInstanceId)
                .OnDelete(DeleteBehavior.Restrict);
            // One-to-one with KubernetesDesiredResource, this type being the dependent side;
            // Restrict blocks deleting a desired resource that still has an applied row.
            entity.HasOne<KubernetesDesiredResource>()
                .WithOne()
                .HasForeignKey<AppliedKubernetesMonitoredResource>()
                .OnDelete(DeleteBehavior.Restrict);
            // Subtypes share one table, told apart by the enum names "Present", "Missing" and
            // "Unknown" in this column.
            entity.HasDiscriminator<string>("AppliedKubernetesMonitoredResourceType")
                .HasValue<PresentKubernetesMonitoredResource>(AppliedKubernetesMonitoredResourceType.Present.ToString())
                .HasValue<MissingKubernetesMonitoredResource>(AppliedKubernetesMonitoredResourceType.Missing.ToString())
                .HasValue<UnknownKubernetesMonitoredResource>(AppliedKubernetesMonitoredResourceType.Unknown.ToString());
        });
        
        // Gives this type the same 253-character non-Unicode limits as the other Kubernetes
        // resource columns.
        modelBuilder.Entity<KnownKubernetesMonitoredResource>(entity =>
        {
            entity.OwnsOne(e => e.GroupVersionKind, e =>
            {
                e.Property(gv => gv.Group)
                    .IsUnicode(false)
                    .HasMaxLength(KubernetesCommonCharacterLimit);
                e.Property(gv => gv.Version)
                    .IsUnicode(false)
                    .HasMaxLength(KubernetesCommonCharacterLimit);
                e.Property(gv => gv.Kind)
                    .IsUnicode(false)
                    .HasMaxLength(KubernetesCommonCharacterLimit);
            });
            entity.Property(e => e.Name)
                .IsUnicode(false)
                .HasMaxLength(KubernetesCommonCharacterLimit);
            entity.Property(e => e.KubernetesNamespace)
                .IsUnicode(false)
                .HasMaxLength(KubernetesCommonCharacterLimit);
        });
        
        modelBuilder.Entity<PresentKubernetesMonitoredResource>(entity =>
        {
            entity.Ignore(e => e.AttachmentReferences);
        });

        // Runs after the inline setup, so configuration classes in this assembly can add to it or
        // override what it sets.
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(ObservabilityDbContext).Assembly);

        // Manifests are compressed and encrypted with the master key before storage, which is why
        // the constructor insists on the encryption.
        modelBuilder.Entity<KubernetesManifest>()
            .Property(e => e.Manifest)
            .HasConversion(new CompressedEncryptedBinaryConverter<ManifestWithSensitiveValues>(masterKeyEncryption));

        modelBuilder.Entity<KubernetesJsonPatch>()
            .Property(e => e.JsonPatch)
            .HasConversion(new CompressedEncryptedBinaryConverter<JsonPatchWithSensitiveValues>(masterKeyEncryption));
    }

    /// <summary>
    /// Untracking comes before base disposal so the tracker never holds a context that is being
    /// disposed; with no tracker this is skipped.
    /// </summary>
    public override void Dispose()
    {
        dbContextTracker?.Untrack(this);
        base.Dispose();
    }

    /// <summary>
    /// Goes through Dispose first so the async path untracks the context too.
    /// </summary>
    public override async ValueTask DisposeAsync()
    {
        Dispose();
        await base.DisposeAsync();
    }
}
