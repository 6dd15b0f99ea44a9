/*
 * Stores Kubernetes desired resources in the observability database, passing most reads and
 * deletes through to a generic desired-resource repository and adding manifest attachment handling
 * around them. Deletes remove each resource's manifest attachment before the inner repository
 * removes the rows. Upserts write the row first, read it back by its identifying fields, and only
 * then store the manifest under that row's key. The upsert runs as one SQL MERGE on a relational
 * provider and as a tracked find-then-add-or-update on EF Core's InMemory provider. Two further
 * queries read the DesiredResources table directly: one finds rows left behind by a newer
 * deployment of the same application instance, and one summarises rows per application instance.
 */
using Microsoft.EntityFrameworkCore;
using Octopus.Core.Extensions;
using Octopus.CoreUtilities.Extensions;
using Octopus.Data.Model;
using Octopus.Observability.Models;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Time;
using KubernetesDeploymentStatusId = Octopus.Observability.MessageContracts.Features.Kubernetes.DesiredResourceId;
using Octopus.Core.Features.Kubernetes;

namespace Octopus.Observability.Persistence.Repositories
{
    public class KubernetesDesiredResourceRepository : IKubernetesDesiredResourceRepository
    {
        readonly ObservabilityDbContext dbContext;
        readonly IClock clock;
        /// <summary>
        /// Manifests are held outside the DesiredResources row, in an attachment store keyed by
        /// GetManifestAttachmentKey, which is derived from the application instance and the
        /// resource id.
        /// </summary>
        readonly IManifestRepository manifestRepository;
        /// <summary>
        /// List, Get, TryGet, GetMany, GetForResourceSource and GetAllInSpaceForResourceSource pass
        /// their arguments to this repository unchanged and return its result as is.
        /// </summary>
        readonly IDesiredResourceRepository<KubernetesDesiredResource> inner;

        /// <summary>
        /// The attachment-store manifest repository is received here but stored and used through
        /// the IManifestRepository field.
        /// </summary>
        public KubernetesDesiredResourceRepository(ObservabilityDbContext dbContext,
                                           IClock clock,
                                           IAttachmentStoreManifestRepository manifestRepository,
                                           IDesiredResourceRepository<KubernetesDesiredResource> inner)
        {
            this.dbContext = dbContext;
            this.clock = clock;
            this.manifestRepository = manifestRepository;
            this.inner = inner;
        }

        public async Task<IReadOnlyCollection<KubernetesDesiredResource>> List(ApplicationInstanceId applicationInstanceId, CancellationToken cancellationToken)
        {
            return await inner.List(applicationInstanceId, cancellationToken);
        }

        public async Task<KubernetesDesiredResource> Get(ApplicationInstanceId applicationInstanceId,
                                                 MessageContracts.Features.Kubernetes.DesiredResourceId desiredResourceId,
                                                 CancellationToken cancellationToken)
        {
            return await inner.Get(applicationInstanceId, desiredResourceId, cancellationToken);
        }

        public async Task<KubernetesDesiredResource?> TryGet(KubernetesResourceName name,
                                        KubernetesNamespace? @namespace,
                                        GroupVersionKind groupVersionKind,
                                        ApplicationInstanceId applicationInstanceId,
                                        ResourceSourceId resourceSourceId,
                                        CancellationToken cancellationToken)
        {
            return await inner.TryGet(name, @namespace, groupVersionKind, applicationInstanceId, resourceSourceId, cancellationToken);
        }

        public async Task<ICollection<KubernetesDesiredResource>> GetMany(ApplicationInstanceId applicationInstanceId,
                                                                  IEnumerable<MessageContracts.Features.Kubernetes.DesiredResourceId> desiredResourceIds,
                                                                  CancellationToken cancellationToken)
        {
            return await inner.GetMany(applicationInstanceId, desiredResourceIds, cancellationToken);
        }

        public async Task<ICollection<KubernetesDesiredResource>> GetForResourceSource(ApplicationInstanceId applicationInstanceId,
                                                                ResourceSourceId resourceSourceId,
                                                                CancellationToken cancellationToken)
        {
            return await inner.GetForResourceSource(applicationInstanceId, resourceSourceId, cancellationToken);
        }

        public async Task<ICollection<KubernetesDesiredResource>> GetAllInSpaceForResourceSource(SpaceId spaceId,
                                                                         ResourceSourceId resourceSourceId,
                                                                         CancellationToken cancellationToken)
        {
            return await inner.GetAllInSpaceForResourceSource(spaceId, resourceSourceId, cancellationToken);
        }

        /// <summary>
        /// Deletes the given rows and their manifests, returning the count reported by the inner
        /// repository. An empty id collection makes no manifest calls and passes the empty
        /// collection on.
        /// </summary>
        public async Task<int> DeleteImmediately(ApplicationInstanceId applicationInstanceId,
                                         ICollection<MessageContracts.Features.Kubernetes.DesiredResourceId> idsToDelete,
                                         CancellationToken cancellationToken)
        {
            foreach (var desiredResourceId in idsToDelete)
            {
                // The key is built from the instance and id alone, so no row has to be loaded to
                // find its manifest. The calls run one after another, one per id, before any row
                // is removed.
                await manifestRepository.TryDeleteManifest(KubernetesDesiredResource.GetManifestAttachmentKey(applicationInstanceId, desiredResourceId),
                                                           cancellationToken);
            }

            return await inner.DeleteImmediately(applicationInstanceId, idsToDelete, cancellationToken);
        }

        public async Task<KubernetesDesiredResource> UpsertImmediately(KubernetesResourceName name,
                                                       KubernetesNamespace kubernetesNamespace,
                                                       GroupVersionKind groupVersionKind,
                                                       ApplicationInstanceId applicationInstanceId,
                                                       ResourceSourceId resourceSourceId,
                                                       DeploymentId deploymentId,
                                                       ManifestWithSensitiveValues manifest,
                                                       CancellationToken cancellationToken)
        {
            // Insert-or-update in one MERGE statement, so a resource's row is found by its name,
            // namespace, group/version/kind, application instance and resource source, with only
            // the deployment and timestamp refreshed on a match. The namespace test treats two
            // NULLs as equal, because plain "=" is never true for NULL and a cluster-scoped
            // resource would otherwise get a new row on every upsert. Every value in the
            // interpolated string, including the constant source type, is sent as a SQL parameter
            // by ExecuteSqlAsync.
            // EF Core's InMemory provider (which the context runs on here) runs no SQL: there the same
            // update or insert is made through the context.
            if (!dbContext.Database.IsRelational())
            {
                // The lookup uses the same identifying fields as the MERGE. Because this
                // comparison follows C# equality, a null namespace matches a stored null.
                var existing = await dbContext.DesiredResources.OfType<KubernetesDesiredResource>()
                    .FirstOrDefaultAsync(r => r.Name == name && r.KubernetesNamespace == kubernetesNamespace && r.GroupVersionKind.Group == groupVersionKind.Group && r.GroupVersionKind.Version == groupVersionKind.Version
                                              && r.GroupVersionKind.Kind == groupVersionKind.Kind && r.ApplicationInstanceId == applicationInstanceId && r.ResourceSourceId == resourceSourceId, cancellationToken);
                // The time is read once and converted to a NodaTime Instant, so an insert and an
                // update on this path store the same value. The SQL path passes the clock's
                // DateTimeOffset directly.
                var now = NodaTime.Instant.FromDateTimeOffset(clock.GetUtcTime());
                // A missing row is added with a new sequential GUID id. A found row keeps its id,
                // name and other key fields.
                if (existing == null)
                    dbContext.Add(new KubernetesDesiredResource(new DesiredResourceId(SequentialGuidValueGenerator.Single()), name, kubernetesNamespace, groupVersionKind, applicationInstanceId, resourceSourceId, deploymentId, now));
                else
                {
                    // Only DeploymentId and LastUpdated are assigned, matching the MERGE's WHEN
                    // MATCHED branch, so SaveChangesAsync updates just these columns.
                    dbContext.Entry(existing).Property(r => r.DeploymentId).CurrentValue = deploymentId;
                    dbContext.Entry(existing).Property(r => r.LastUpdated).CurrentValue = now;
                }
                // Nothing reaches the store until this call. The read-back below depends on the
                // row having been saved first.
                await dbContext.SaveChangesAsync(cancellationToken);
            }
            else
            await dbContext.Database.ExecuteSqlAsync($@"MERGE INTO [Observability].[DesiredResources] WITH (HOLDLOCK) AS dest
USING (VALUES ({name.Value}, {kubernetesNamespace?.Value}, {groupVersionKind.Group}, {groupVersionKind.Version}, {groupVersionKind.Kind}, {applicationInstanceId.Value}, {resourceSourceId.Value}))
AS src (Name, KubernetesNamespace, GroupVersionKind_Group, GroupVersionKind_Version, GroupVersionKind_Kind, ApplicationInstanceId, ResourceSourceId)
ON (
   dest.Name = src.Name
       AND (dest.KubernetesNamespace = src.KubernetesNamespace OR (dest.KubernetesNamespace IS NULL AND src.KubernetesNamespace IS NULL))
       AND dest.GroupVersionKind_Group = src.GroupVersionKind_Group
       AND dest.GroupVersionKind_Version = src.GroupVersionKind_Version
       AND dest.GroupVersionKind_Kind = src.GroupVersionKind_Kind
       AND dest.ApplicationInstanceId = src.ApplicationInstanceId
       AND dest.ResourceSourceId = src.ResourceSourceId
       AND dest.ResourceSourceType = {"KubernetesMonitor"}
)
WHEN MATCHED THEN
   UPDATE SET DeploymentId = {deploymentId.Value}, LastUpdated = {clock.GetUtcTime()}
WHEN NOT MATCHED THEN
   INSERT (Id, Name, KubernetesNamespace, GroupVersionKind_Group, GroupVersionKind_Version, GroupVersionKind_Kind, ApplicationInstanceId, ResourceSourceId, DeploymentId, ResourceSourceType, LastUpdated)
   VALUES ({SequentialGuidValueGenerator.Single()}, src.Name, src.KubernetesNamespace, src.GroupVersionKind_Group, src.GroupVersionKind_Version, src.GroupVersionKind_Kind, src.ApplicationInstanceId, src.ResourceSourceId, {deploymentId.Value}, {"KubernetesMonitor"}, {clock.GetUtcTime()});",
                                             cancellationToken);

            // The row is read back because the MERGE returns nothing, and on an insert its id is
            // only generated inside the statement. AsNoTracking returns a detached copy, so the
            // caller's changes to it are not saved by this context.
            var desiredResource = await dbContext.DesiredResources
                                                 .AsNoTracking()
                                                 .OfType<KubernetesDesiredResource>()
                                                 .FirstOrDefaultAsync(desiredResource => desiredResource.Name == name
                                                                                         && desiredResource.KubernetesNamespace == kubernetesNamespace
                                                                                         && desiredResource.GroupVersionKind.Group == groupVersionKind.Group
                                                                                         && desiredResource.GroupVersionKind.Version == groupVersionKind.Version
                                                                                         && desiredResource.GroupVersionKind.Kind == groupVersionKind.Kind
                                                                                         && desiredResource.ApplicationInstanceId == applicationInstanceId
                                                                                         && desiredResource.ResourceSourceId == resourceSourceId,
                                                                                     cancellationToken);

            // No row after a completed write means neither branch left a matching row. The method
            // then throws before any manifest is written.
            if (desiredResource is null)
            {
                throw new Exception("Desired resource failed to be created");
            }

            if (manifest != null)
            {
                // The manifest is written only after the row exists, because its key needs the
                // row's id. It is skipped when manifest is null.
                await manifestRepository.TryWriteManifest(desiredResource.GetManifestAttachmentKey(), manifest, cancellationToken);
            }

            return  desiredResource;
        }

        /// <summary>
        /// The two collections are built from the same query and have one entry per unwanted row in
        /// the same order. RelatedResourceSourceIds is not de-duplicated, so two rows from one
        /// source list that source twice.
        /// </summary>
        public record PrunedDesiredResourcesResult(ApplicationInstanceId ApplicationInstanceId, ICollection<KubernetesDeploymentStatusId> UnwantedDesiredResourceIds, ICollection<ResourceSourceId> RelatedResourceSourceIds, DeploymentId LatestDeploymentId);    
        
        /// <summary>
        /// Returns null when no row carries the reference deployment or no latest deployment is
        /// found. Otherwise it returns every row of that application instance that was not last
        /// written by the most recent deployment. For example, rows A (D1, updated 10:00), B (D2,
        /// 11:00) and C (D2, 11:05) give latest D2 and unwanted [A]. If all rows belong to D2, the
        /// collections are empty rather than the result being null.
        /// </summary>
        public async Task<PrunedDesiredResourcesResult?> GetResourcesThatAreNotDeployedInTheLatestDeployment(DeploymentId referenceDeploymentId,
                                                                                                              CancellationToken cancellationToken)
        {
            // The application instance is taken from the first row found for the reference
            // deployment, with no ordering. The reference deployment serves only to locate the
            // instance and may itself be the latest.
            var applicationInstanceId = await dbContext.DesiredResources
                                                       .OfType<KubernetesDesiredResource>()
                                                       .Where(r => r.DeploymentId == referenceDeploymentId)
                                                       .Select(r => r.ApplicationInstanceId)
                                                       .FirstOrDefaultAsync(cancellationToken);
            if (applicationInstanceId is null)
            {
                return null;
            }

            // The latest deployment is the one on the row with the greatest LastUpdated in the
            // instance. Both the MERGE update and the insert set LastUpdated, so this is the
            // deployment of the most recent upsert.
            var latestDeploymentId = await dbContext.DesiredResources
                                                    .OfType<KubernetesDesiredResource>()
                                                    .Where(r => r.ApplicationInstanceId == applicationInstanceId)
                                                    .OrderByDescending(r => r.LastUpdated)
                                                    .Select(r=> r.DeploymentId)
                                                    .FirstOrDefaultAsync(cancellationToken);

            if (latestDeploymentId is null)
            {
                return null;
            }

            // Only the id and resource source id are fetched, so full entities are not
            // materialised for the comparison.
            var desiredResourceIds = dbContext.DesiredResources
                                              .OfType<KubernetesDesiredResource>()
                                              .Where(r => r.ApplicationInstanceId == applicationInstanceId
                                                  && r.DeploymentId != latestDeploymentId)
                                              .Select(r=> new { r.Id, r.ResourceSourceId })
                                              .ToArray();

            // The array is enumerated twice, and each projection keeps the original row order,
            // which keeps the two collections aligned.
            return new PrunedDesiredResourcesResult(applicationInstanceId,
                                                    desiredResourceIds.Select(r => r.Id).ToArray(),
                                                    desiredResourceIds.Select(r => r.ResourceSourceId).ToArray(),
                                                    latestDeploymentId);
        }

        /// <summary>
        /// Builds one entry per application instance that has at least one row. Requested instances
        /// without rows are absent from the dictionary, and an empty input gives an empty
        /// dictionary.
        /// </summary>
        public async Task<Dictionary<ApplicationInstanceId, DesiredResourcesAnalyticInformation>> GetAnalyticInformation(
            ICollection<ApplicationInstanceId> applicationInstanceIds,
            CancellationToken cancellationToken)
        {
            // The rows are grouped after the fetch, as EF Core does for a final GroupBy on a
            // relational provider (the InMemory provider does not translate one).
            var resources = await dbContext.DesiredResources
                                  .AsNoTracking()
                                  .OfType<KubernetesDesiredResource>()
                                  .Where(r => applicationInstanceIds.Contains(r.ApplicationInstanceId))
                                  .ToListAsync(cancellationToken);
            // For each instance, Count is the number of rows, and the two arrays hold the distinct
            // deployment ids and distinct resource source ids among those rows. For example, three
            // rows from deployments D1, D1 and D2 with one source give 3, [D1, D2] and one source
            // id.
            return resources.GroupBy(res => res.ApplicationInstanceId)
                                  .ToDictionary(group => group.Key, 
                                      group => new DesiredResourcesAnalyticInformation(
                                       @group.Count(),
                                       @group.Select(g => g.DeploymentId).Distinct().ToArray(),
                                       @group.Select(g => g.ResourceSourceId).Distinct().ToArray()));
        }
    }
}
