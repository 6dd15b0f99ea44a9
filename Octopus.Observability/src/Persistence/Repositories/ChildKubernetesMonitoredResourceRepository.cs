/*
 * Stores, reads and removes the child Kubernetes resources monitored for an application instance,
 * with every query filtered by application instance and, for most, also by resource source.
 * Manifest content is kept apart in a manifest repository, under an attachment key built from
 * source, instance, resource id and manifest id. An upsert allocates a manifest id first, then
 * updates or inserts the row, and only then writes the manifest under the id the row actually
 * holds. Deletes run the other way: rows are looked up to build attachment keys, the manifests are
 * deleted, and then the rows are deleted. Pruning, per-source bulk deletion and per-instance
 * counts are built on these lookups.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using NodaTime;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Extensions;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Persistence;
using Octopus.Observability.Models;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Octopus.Time;
using Serilog;
using ApplicationInstanceId = Octopus.Observability.MessageContracts.Features.Kubernetes.ApplicationInstanceId;
using IClock = Octopus.Time.IClock;

namespace Octopus.Observability.Persistence.Repositories
{
    /// <summary>
    /// Writes and deletes find rows by SqlResourceKey within an instance and source, while TryGet
    /// and Get find them by Id, so the same row can be reached both ways.
    /// </summary>
    public class ChildKubernetesMonitoredResourceRepository : IChildKubernetesMonitoredResourceRepository
    {
        /// <summary>
        /// Used by every query here, and the provider it runs on decides whether upserts go through
        /// raw SQL or through the context.
        /// </summary>
        readonly ObservabilityDbContext dbContext;
        /// <summary>
        /// Supplies the single timestamp written to LastUpdated on each upsert.
        /// </summary>
        readonly IClock clock;
        /// <summary>
        /// Holds manifest content outside the resource table; rows only carry the ManifestId that
        /// forms part of its key.
        /// </summary>
        readonly IManifestRepository manifestRepository;
        /// <summary>
        /// Allocates a new ManifestId, but only for updates that carry a manifest.
        /// </summary>
        readonly IIdAllocator idAllocator;
        /// <summary>
        /// Used only to warn when the upsert batch returns other than one result row.
        /// </summary>
        readonly ILogger logger;

        public ChildKubernetesMonitoredResourceRepository(
            ObservabilityDbContext dbContext,
            IClock clock,
            IManifestRepository manifestRepository,
            IIdAllocator idAllocator,
            ILogger logger)
        {
            this.dbContext = dbContext;
            this.clock = clock;
            this.manifestRepository = manifestRepository;
            this.idAllocator = idAllocator;
            this.logger = logger;
        }

        /// <summary>
        /// Returns every resource of the instance across all resource sources, as a materialised
        /// array; an instance with no rows gives an empty array.
        /// </summary>
        public async Task<IReadOnlyCollection<ChildKubernetesMonitoredResource>> List(ApplicationInstanceId applicationInstanceId, CancellationToken cancellationToken)
        {
            return await dbContext.ChildKubernetesMonitoredResources
                .Where(resource => resource.ApplicationInstanceId == applicationInstanceId)
                .ToArrayAsync(cancellationToken);
        }
        
        /// <summary>
        /// Same as List, narrowed to one resource source.
        /// </summary>
        public async Task<IReadOnlyCollection<ChildKubernetesMonitoredResource>> ListForResourceSource(ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, CancellationToken cancellationToken)
        {
            return await dbContext.ChildKubernetesMonitoredResources
                .Where(resource => resource.ResourceSourceId == resourceSourceId && resource.ApplicationInstanceId == applicationInstanceId)
                .ToArrayAsync(cancellationToken);
        }
        
        /// <summary>
        /// Returns the direct children of one parent, matched on ParentResourceId rather than
        /// RootParentResourceId.
        /// </summary>
        public async Task<IReadOnlyCollection<ChildKubernetesMonitoredResource>> ListChildResources(
            ApplicationInstanceId applicationInstanceId,
            KubernetesMonitoredResourceId parentId,
            CancellationToken cancellationToken)
        {
            return await dbContext.ChildKubernetesMonitoredResources
                .Where(resource => resource.ParentResourceId == parentId && resource.ApplicationInstanceId == applicationInstanceId)
                .ToArrayAsync(cancellationToken);
        }

        /// <summary>
        /// Returns null when no row matches all three of instance, source and id.
        /// </summary>
        public async Task<ChildKubernetesMonitoredResource?> TryGet(ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, KubernetesMonitoredResourceId kubernetesMonitoredResourceId, CancellationToken cancellationToken)
        {
            return await dbContext.ChildKubernetesMonitoredResources
                .FirstOrDefaultAsync(
                    resource => resource.ApplicationInstanceId == applicationInstanceId &&
                                resource.ResourceSourceId == resourceSourceId &&
                                resource.Id == kubernetesMonitoredResourceId, cancellationToken);
        }

        public async Task<ChildKubernetesMonitoredResource> Get(ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, KubernetesMonitoredResourceId kubernetesMonitoredResourceId, CancellationToken cancellationToken)
        {
            // Throws rather than returning null, with the three ids attached as exception data so
            // the missing lookup can be identified.
            return await TryGet(applicationInstanceId, resourceSourceId, kubernetesMonitoredResourceId, cancellationToken)
                   ?? throw new EntityNotFoundException()
                       .WithEntityType<ChildKubernetesMonitoredResource>()
                       .WithData("ApplicationInstanceId", applicationInstanceId.Value)
                       .WithData("ResourceSourceId", resourceSourceId.Value)
                       .WithData("KubernetesMonitoredResourceId", kubernetesMonitoredResourceId.Value);
        }

        public async Task UpsertImmediately(ChildResourceUpdate update, CancellationToken cancellationToken)
        {
            // The key uses name, namespace, group and kind but not version, so the same resource
            // reported under two API versions of one group and kind maps to the same row.
            var sqlResourceKey = SqlResourceKey.FromProperties(update.Name, update.KubernetesNamespace,
                update.GroupVersionKind.Group, update.GroupVersionKind.Kind);
            // Outside of a transaction, we'll get this ID or null
            var manifestId = update.Manifest == null
                ? null
                : await idAllocator.AllocateIdAsync<KubernetesManifest, ManifestId>(cancellationToken);
            // Captured once so that the raw SQL and the context path stamp the same time.
            var now = clock.GetUtcTime();

            // The update-then-insert runs as one SQL batch under an exclusive table lock, so two
            // concurrent upserts for the same key cannot both miss the UPDATE and insert duplicate
            // rows. The row is matched on instance, source id, source type and SqlResourceKey; Id
            // is overwritten from the update rather than used to find the row.
            // EF Core's InMemory provider (which the context runs on here) runs no SQL: there the same
            // update or insert is made through the context.
            List<UpdateOrInsertResult> sqlResults = !dbContext.Database.IsRelational()
                ? [await UpdateOrInsertThroughContext(update, sqlResourceKey, manifestId, now, cancellationToken)]
                : await dbContext.Database.SqlQueryRaw<UpdateOrInsertResult>(@"  BEGIN TRANSACTION;

  SET NOCOUNT ON;

  DECLARE @UpdateOrInsertResult TABLE (
     UpdatedManifestId UNIQUEIDENTIFIER
  );

  UPDATE [Observability].ChildKubernetesMonitoredResources WITH (TABLOCKX)
  SET 
     Id = @Id,
     ParentResourceId = @ParentResourceId,
     RootParentResourceId = @RootParentResourceId,
     Name = @Name,
     KubernetesNamespace = @KubernetesNamespace,
     GroupVersionKind_Group = @GVK_Group,
     GroupVersionKind_Version = @GVK_Version,
     GroupVersionKind_Kind = @GVK_Kind,
     HealthStatus_Code = @HealthCode,
     HealthStatus_Message = @HealthMessage,
     -- Once set, an attachment ID should never change unless being reset to NULL. Otherwise the new ID will have the correct value (or null if no attachment exists)
     ManifestId = CASE WHEN ManifestId IS NOT NULL AND @NewManifestId IS NOT NULL THEN ManifestId ELSE @NewManifestId END,
     LastUpdated = @LastUpdated
  OUTPUT 
     INSERTED.ManifestId
  INTO @UpdateOrInsertResult
  WHERE ApplicationInstanceId = @ApplicationInstanceId
     AND ResourceSourceId = @ResourceSourceId
     AND ResourceSourceType = @ResourceSourceType
     AND SqlResourceKey = @SqlResourceKey;

  IF (@@ROWCOUNT = 0)
  BEGIN
     INSERT INTO [Observability].ChildKubernetesMonitoredResources (
         Id,
         ParentResourceId,
         RootParentResourceId,
         SqlResourceKey,
         Name,
         KubernetesNamespace,
         GroupVersionKind_Group,
         GroupVersionKind_Version,
         GroupVersionKind_Kind,
         HealthStatus_Code,
         HealthStatus_Message,
         ApplicationInstanceId,
         ResourceSourceId,
         ResourceSourceType,
         ManifestId,
         LastUpdated
     )
     OUTPUT 
         INSERTED.ManifestId
     INTO @UpdateOrInsertResult
     VALUES (
         @Id,
         @ParentResourceId,
         @RootParentResourceId,
         @SqlResourceKey,
         @Name,
         @KubernetesNamespace,
         @GVK_Group,
         @GVK_Version,
         @GVK_Kind,
         @HealthCode,
         @HealthMessage,
         @ApplicationInstanceId,
         @ResourceSourceId,
         @ResourceSourceType,
         @NewManifestId,
         @LastUpdated
     );
  END

  SELECT * FROM @UpdateOrInsertResult;

  COMMIT TRANSACTION;",
                new SqlParameter("@Id", update.ResourceId?.Value ?? (object)DBNull.Value),
                new SqlParameter("@ParentResourceId", update.ParentResourceId.Value),
                new SqlParameter("@RootParentResourceId", update.RootParentResourceId.Value),
                new SqlParameter("@SqlResourceKey", sqlResourceKey.Value),
                new SqlParameter("@Name", update.Name?.Value ?? (object)DBNull.Value),
                new SqlParameter("@KubernetesNamespace", update.KubernetesNamespace?.Value ?? (object)DBNull.Value),
                new SqlParameter("@GVK_Group", update.GroupVersionKind?.Group ?? (object)DBNull.Value),
                new SqlParameter("@GVK_Version", update.GroupVersionKind?.Version ?? (object)DBNull.Value),
                new SqlParameter("@GVK_Kind", update.GroupVersionKind?.Kind ?? (object)DBNull.Value),
                new SqlParameter("@HealthCode", update.HealthStatus.Code.ToString()),
                new SqlParameter("@HealthMessage", update.HealthStatus.Message ?? string.Empty),
                new SqlParameter("@NewManifestId", manifestId?.Value ?? (object)DBNull.Value),
                new SqlParameter("@LastUpdated", now),
                new SqlParameter("@ApplicationInstanceId", update.ApplicationInstanceId.Value),
                new SqlParameter("@ResourceSourceId", update.ResourceSourceId.Value),
                new SqlParameter("@ResourceSourceType", update.ResourceSourceType.ToString())
            ).ToListAsync(cancellationToken);

            // A result count other than one is only logged; the method goes on using the first
            // result, if any.
            if (sqlResults.Count != 1)
            {
                logger.Warning("Received {ResultCount} results from {Repository} when inserting resource for {ResourceId}, expected 1", sqlResults.Count, nameof(ChildKubernetesMonitoredResourceRepository), update.ResourceId);
            }

            // An empty result list or a NULL ManifestId column both give null here, which skips
            // the manifest write below.
            var updatedManifestId = sqlResults.FirstOrDefault()?.UpdatedManifestId is { } updatedGuid ? updatedGuid.ToManifestId() : null;

            // The id used is the one the row now holds, not necessarily the one just allocated.
            // For example, if the row already has A and B was allocated, the row keeps A and the
            // manifest is written under A, leaving B unused. If the update has no manifest,
            // nothing was allocated, the row's ManifestId is reset to NULL and no write happens.
            if (updatedManifestId != null && update.Manifest != null)
            {
                await manifestRepository.TryWriteManifest(
                    ChildKubernetesMonitoredResource.GetManifestAttachmentKey(update.ResourceSourceId, update.ApplicationInstanceId, update.ResourceId!, updatedManifestId),
                    update.Manifest, 
                    cancellationToken);
            }
        }

        /// <summary>
        /// Stands in for the SQL batch on non-relational providers: it matches on the same four
        /// columns, applies the same manifest id rule and returns the stored manifest id just as
        /// the OUTPUT clause would.
        /// </summary>
        async Task<UpdateOrInsertResult> UpdateOrInsertThroughContext(ChildResourceUpdate update, SqlResourceKey sqlResourceKey, ManifestId? newManifestId, DateTimeOffset now, CancellationToken cancellationToken)
        {
            var previous = await dbContext.ChildKubernetesMonitoredResources.FirstOrDefaultAsync(r => r.ApplicationInstanceId == update.ApplicationInstanceId && r.ResourceSourceId == update.ResourceSourceId
                && r.ResourceSourceType == update.ResourceSourceType && r.SqlResourceKey == sqlResourceKey, cancellationToken);
            // As the SQL does: a manifest id once set is kept, unless it is reset.
            var manifestId = previous?.ManifestId != null && newManifestId != null ? previous.ManifestId : newManifestId;
            // The old row is replaced rather than edited, because the update may change Id.
            if (previous != null)
            {
                dbContext.Remove(previous);
                // Saving the removal before the Add means the context no longer tracks the old
                // entity when a new one, possibly with the same Id, is added.
                await dbContext.SaveChangesAsync(cancellationToken);
            }

            // Every column is taken from the update, as in the SQL UPDATE, apart from ManifestId,
            // which follows the rule above.
            dbContext.Add(new ChildKubernetesMonitoredResource(update.ResourceId, update.RootParentResourceId, update.Name, update.KubernetesNamespace, update.GroupVersionKind, update.HealthStatus,
                update.ParentResourceId, update.ApplicationInstanceId, update.ResourceSourceId, update.ResourceSourceType, Instant.FromDateTimeOffset(now), manifestId!));
            await dbContext.SaveChangesAsync(cancellationToken);
            // Carries the stored manifest id, which may be null, in the same shape the SQL path
            // returns.
            return new UpdateOrInsertResult { UpdatedManifestId = manifestId?.Value };
        }

        /// <summary>
        /// Deletes every row of the instance and source whose key is not in the keep set, then
        /// reports which keep-set keys have no row. For example, keep {a, b, c} against rows {a, b,
        /// d} deletes d, returns a count of 1, and reports c as missing.
        /// </summary>
        public async Task<PruneResult> PruneOtherKubernetesMonitoredResources(ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, ICollection<ResourceKey> resourceKeysToKeep, CancellationToken cancellationToken)
        {
            // Keys are compared in their SqlResourceKey form, since that is the column the query
            // can filter on.
            var sqlResourceKeys = resourceKeysToKeep.Select(SqlResourceKey.FromResourceKey).ToList();
            // The database returns only the key parts, Id and ManifestId; attachment keys are
            // built in memory after ToArrayAsync, because GetManifestAttachmentKey is ordinary C#.
            var resourcesToDelete = (await dbContext.ChildKubernetesMonitoredResources
                    .Where(r => r.ApplicationInstanceId == applicationInstanceId && r.ResourceSourceId == resourceSourceId && !sqlResourceKeys.Contains(r.SqlResourceKey))
                    .Select(r => new { ResourceKey = new ResourceKey(r.Name, r.KubernetesNamespace, r.GroupVersionKind.Group, r.GroupVersionKind.Kind), r.Id, r.ManifestId })
                    .ToArrayAsync(cancellationToken))
                .Select(resource => new ResourceToDelete(
                    resource.ResourceKey,
                    resource.Id,
                    ChildKubernetesMonitoredResource.GetManifestAttachmentKey(resourceSourceId, applicationInstanceId, resource.Id, resource.ManifestId)))
                .ToArray();

            // Goes through the private overload, so the manifests of the pruned rows are deleted
            // before the rows themselves.
            var numberDeleted = await DeleteImmediately(applicationInstanceId, resourceSourceId, resourcesToDelete, cancellationToken);

            // Rows are re-read after the delete, so that keep keys are checked against what is
            // actually stored.
            var remainingKeys = await dbContext.ChildKubernetesMonitoredResources
                .Where(r => r.ApplicationInstanceId == applicationInstanceId && r.ResourceSourceId == resourceSourceId && sqlResourceKeys.Contains(r.SqlResourceKey))
                .Select(r => r.ResourceKey())
                .ToArrayAsync(cancellationToken);

            // Except also drops duplicate keys, so a key listed twice in the keep set and missing
            // is reported once.
            return new PruneResult(numberDeleted, resourceKeysToKeep.Except(remainingKeys).ToArray());
        }

        /// <summary>
        /// Keys with no matching row are silently ignored, and the returned count covers only rows
        /// that existed.
        /// </summary>
        public async Task<int> DeleteImmediately(
            ApplicationInstanceId applicationInstanceId,
            ResourceSourceId resourceSourceId,
            IReadOnlyCollection<ResourceKey> resourceKeysToDelete,
            CancellationToken cancellationToken)
        {
            var sqlResourceKeys = resourceKeysToDelete.Select(SqlResourceKey.FromResourceKey).ToList();
            // Looked up first to get each row's Id and ManifestId, which the attachment keys for
            // manifest deletion need.
            var resourcesToDelete = (await dbContext.ChildKubernetesMonitoredResources
                    .Where(r => r.ApplicationInstanceId == applicationInstanceId && r.ResourceSourceId == resourceSourceId && sqlResourceKeys.Contains(r.SqlResourceKey))
                    .Select(r => new { ResourceKey = new ResourceKey(r.Name, r.KubernetesNamespace, r.GroupVersionKind.Group, r.GroupVersionKind.Kind), r.Id, r.ManifestId })
                    .ToListAsync(cancellationToken))
                .Select(resource => new ResourceToDelete(
                    resource.ResourceKey,
                    resource.Id,
                    ChildKubernetesMonitoredResource.GetManifestAttachmentKey(resourceSourceId, applicationInstanceId, resource.Id, resource.ManifestId)))
                .ToArray();

            return await DeleteImmediately(applicationInstanceId, resourceSourceId, resourcesToDelete, cancellationToken);
        }

        /// <summary>
        /// Removes all of an instance's resources and their manifests, one resource source at a
        /// time.
        /// </summary>
        public async Task DeleteForApplicationInstance(ApplicationInstanceId id, CancellationToken cancellationToken)
        {
            // Grouped by source because the private delete filters on a single resource source; an
            // instance with no rows produces no groups and deletes nothing.
            var sources = (await List(id, cancellationToken)).GroupBy(r => r.ResourceSourceId);
            foreach (var source in sources)
            {
                await DeleteImmediately(id, source.Key, source.Select(r => r.ResourceKey()).ToList(), cancellationToken);
            }
        }

        /// <summary>
        /// Deletes the given resources of an application instance and resource source. 
        /// </summary>
        /// <returns>The number of resources deleted</returns>
        async Task<int> DeleteImmediately(
            ApplicationInstanceId applicationInstanceId,
            ResourceSourceId resourceSourceId,
            IReadOnlyCollection<ResourceToDelete> resourcesToDelete,
            CancellationToken cancellationToken)
        {
            // Outside of a transaction, remove the manifests from the side table
            await manifestRepository.TryDeleteManyManifests(resourcesToDelete.Select(r => r.ManifestAttachmentKey).ToArray(), cancellationToken);
            // The ResourceKey is turned back into SqlResourceKey to match rows by the indexed key
            // column, again scoped to this instance and source.
            var sqlResourceKeys = resourcesToDelete.Select(l => SqlResourceKey.FromResourceKey(l.ResourceKey)).ToList();
            // The count of rows deleted comes from ExecuteDeleteOnAnyProviderAsync.
            return await dbContext.ChildKubernetesMonitoredResources
                .Where(r => r.ApplicationInstanceId == applicationInstanceId && r.ResourceSourceId == resourceSourceId && sqlResourceKeys.Contains(r.SqlResourceKey))
                .ExecuteDeleteOnAnyProviderAsync(dbContext, cancellationToken);
        }

        /// <summary>
        /// Instances with no rows have no group and so are absent from the dictionary rather than
        /// mapped to zero; an empty id list gives an empty dictionary.
        /// </summary>
        public async Task<Dictionary<ApplicationInstanceId, int>> GetResourceCountPerApplicationInstance(List<ApplicationInstanceId> applicationInstanceIds, CancellationToken cancellationToken)
        {
            // No tracking is needed, since only counts are read.
            return await dbContext.ChildKubernetesMonitoredResources
                .AsNoTracking()
                .Where(x => applicationInstanceIds.Contains(x.ApplicationInstanceId))
                .GroupBy(res => res.ApplicationInstanceId)
                .Select(grp => new { grp.Key, Count = grp.Count() })
                .ToDictionaryAsync(group => group.Key, group => group.Count, cancellationToken);
        }

        /// <summary>
        /// MissingResources lists the keep-set keys that had no stored row after pruning.
        /// </summary>
        public record PruneResult(int DeletedCount, ResourceKey[] MissingResources);

        /// <summary>
        /// Pairs a resource's key, used to delete its row, with the attachment key used to delete
        /// its manifest.
        /// </summary>
        private class ResourceToDelete
        {
            public ResourceToDelete(ResourceKey resourceKey, KubernetesMonitoredResourceId resourceId, Core.Features.Kubernetes.ManifestAttachmentKey manifestAttachmentKey)
            {
                ResourceKey = resourceKey;
                ResourceId = resourceId;
                ManifestAttachmentKey = manifestAttachmentKey;
            }

            public ResourceKey ResourceKey { get; }
            public KubernetesMonitoredResourceId ResourceId { get; }
            public Core.Features.Kubernetes.ManifestAttachmentKey ManifestAttachmentKey { get; }
        }

        /// <summary>
        /// Row shape that SqlQueryRaw maps the batch's final SELECT into; the property name must
        /// match the UpdatedManifestId column of the table variable.
        /// </summary>
        public class UpdateOrInsertResult
        {
            /// <summary>
            /// Null when the stored row has no manifest.
            /// </summary>
            public Guid? UpdatedManifestId { get; set; }
        }
    }
}
