/*
 * Reads and deletes desired resources of subtype T from the shared DesiredResources set of the EF
 * Core context, narrowing each query with OfType. Every query is scoped to one application
 * instance, except the space-wide lookup, which matches instances through an application-instance
 * subquery for the space. Get and GetMany throw EntityNotFoundException when rows are absent.
 * TryGet returns null instead, and List and GetForResourceSource return empty collections.
 * Deletion is the only write, and it goes through a bulk delete extension on the query rather than
 * tracked removal.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Octopus.Core;
using Octopus.Core.Extensions;
using Octopus.Core.Model.Exceptions;
using Octopus.Observability.Models;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Spaces;
using KubernetesTinyTypes = Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.Persistence.Repositories
{
    /// <summary>
    /// T narrows the shared set, so a row of another DesiredResource subtype with a matching id is
    /// treated as absent by every read here.
    /// </summary>
    public class DesiredResourceRepository<T>: IDesiredResourceRepository<T> where T : DesiredResource
    {
        private ObservabilityDbContext _dbContext;

        public DesiredResourceRepository(ObservabilityDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<IReadOnlyCollection<T>> List(ApplicationInstanceId applicationInstanceId, CancellationToken cancellationToken)
        {
            // The filter runs before OfType, and the results are materialized as an array. No
            // match yields an empty array, not an exception.
            return await _dbContext.DesiredResources
                .Where(desiredResource => desiredResource.ApplicationInstanceId == applicationInstanceId)
                .OfType<T>()
                .ToArrayAsync(cancellationToken);
        }

        public async Task<T> Get(ApplicationInstanceId applicationInstanceId, DesiredResourceId desiredResourceId, CancellationToken cancellationToken)
        {
            // If the id exists but belongs to another application instance or another subtype,
            // OfType and the filter exclude it, so the lookup falls through to the not-found
            // exception.
            var desiredResource = await _dbContext.DesiredResources
                 .Where(desiredResource => desiredResource.Id == desiredResourceId && desiredResource.ApplicationInstanceId == applicationInstanceId)
                 .OfType<T>()
                 .FirstOrDefaultAsync(cancellationToken);

            if (desiredResource == null)
                throw new EntityNotFoundException().WithEntityType<T>().WithEntityId(desiredResourceId);
            return desiredResource;
        }

        public async Task<T> TryGet(
            KubernetesTinyTypes.KubernetesResourceName name,
            KubernetesTinyTypes.KubernetesNamespace @namespace,
            GroupVersionKind groupVersionKind,
            ApplicationInstanceId applicationInstanceId,
            ResourceSourceId resourceSourceId,
            CancellationToken cancellationToken)
        {
            // Lookup by natural key: name, namespace, the Group, Version and Kind members compared
            // one by one, application instance and resource source. FirstOrDefaultAsync yields
            // null when nothing matches.
            return await _dbContext.DesiredResources
                .OfType<T>()
                .FirstOrDefaultAsync(desiredResource => desiredResource.Name == name &&
                                                       desiredResource.KubernetesNamespace == @namespace &&
                                                       desiredResource.GroupVersionKind.Group == groupVersionKind.Group &&
                                                       desiredResource.GroupVersionKind.Version == groupVersionKind.Version &&
                                                       desiredResource.GroupVersionKind.Kind == groupVersionKind.Kind &&
                                                       desiredResource.ApplicationInstanceId == applicationInstanceId &&
                                                       desiredResource.ResourceSourceId == resourceSourceId, cancellationToken);
        }

        public async Task<ICollection<T>> GetMany(ApplicationInstanceId applicationInstanceId, IEnumerable<DesiredResourceId> desiredResourceIds, CancellationToken cancellationToken)
        {
            // desiredResourceIds is enumerated here for Contains and again in Except below, so a
            // lazily produced sequence is evaluated twice.
            var resources = await _dbContext.DesiredResources
                .Where(r => r.ApplicationInstanceId == applicationInstanceId && desiredResourceIds.Contains(r.Id))
                .OfType<T>()
                .ToListAsync(cancellationToken);

            // Except is a set difference, so duplicate input ids collapse. For example, requesting
            // A, B, B when only A exists throws with B listed once. An empty input returns an
            // empty list.
            var missingIds = desiredResourceIds.Except(resources.Select(r => r.Id)).ToArray();
            if (missingIds.Length != 0)
            {
                throw new EntityNotFoundException().WithEntityType<T>().WithEntityIds(missingIds);
            }

            return resources;
        }

        public async Task<ICollection<T>> GetForResourceSource(ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, CancellationToken cancellationToken)
        {
            return await _dbContext.DesiredResources
                .OfType<T>()
                .Where(r => r.ResourceSourceId == resourceSourceId && r.ApplicationInstanceId == applicationInstanceId)
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Returns all desired resources for a given resource source across all application instances in a space.
        /// </summary>
        public async Task<ICollection<T>> GetAllInSpaceForResourceSource(
            SpaceId spaceId,
            ResourceSourceId resourceSourceId,
            CancellationToken cancellationToken)
        {
            // This stays an unexecuted query and is composed into the query below as a subquery,
            // so no separate round trip loads the instance ids.
            var applicationInstanceIdsInSpace = _dbContext.ApplicationInstances
                    .Where(a => a.SpaceId == spaceId)
                    .Select(a => a.Id);

            return await _dbContext.DesiredResources
                .OfType<T>()
                .Where(r => r.ResourceSourceId == resourceSourceId &&
                            applicationInstanceIdsInSpace.Contains(r.ApplicationInstanceId))
                .ToListAsync(cancellationToken);
        }

        public async Task<int> DeleteImmediately(ApplicationInstanceId applicationInstanceId, ICollection<DesiredResourceId> idsToDelete, CancellationToken cancellationToken)
        {
            // Unlike the reads, this has no OfType filter, so matching rows of any DesiredResource
            // subtype are deleted. Ids with no matching row are skipped without an exception.
            return await _dbContext.DesiredResources
                .Where(r => r.ApplicationInstanceId == applicationInstanceId && idsToDelete.Contains(r.Id))
                .ExecuteDeleteOnAnyProviderAsync(_dbContext, cancellationToken);
        }
    }
}
