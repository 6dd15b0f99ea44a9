/*
 * Keeps the records of which Kubernetes resources an ArgoCD application is meant to have, keyed by
 * name, namespace, group/version/kind, application instance and resource source. Every read,
 * listing and delete is forwarded to the injected general repository and its result is returned
 * unchanged. The upsert works on the shared database context itself. On a relational provider it
 * runs one MERGE statement; on any other provider it finds and saves the entity through the
 * context. Either way it then reads the row back by the same key and returns it, throwing if
 * nothing is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Octopus.Core.Extensions;
using Octopus.Observability.Models;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Data.Model;
using Octopus.Time;

namespace Octopus.Observability.Persistence.Repositories
{
    /// <summary>
    /// Reads, listings and deletions are passed straight to the general desired-resource store.
    /// Only the upsert is written here, with SQL that fixes ResourceSourceType to
    /// "ArgoCDApplication".
    /// </summary>
    public class ArgoCDDesiredResourceRepository : IArgoCDDesiredResourceRepository
    {
        /// <summary>
        /// Used only by UpsertImmediately, both to write the row and to read it back.
        /// </summary>
        private readonly ObservabilityDbContext dbContext;
        /// <summary>
        /// Receives every other operation, so changes to lookup, listing or delete behaviour belong
        /// there rather than here.
        /// </summary>
        private readonly IDesiredResourceRepository<ArgoCDDesiredResource> inner;
        /// <summary>
        /// Source of the LastUpdated timestamp on both the insert and the update branches of the
        /// upsert.
        /// </summary>
        private readonly IClock clock;

        /// <summary>
        /// Only stores its three dependencies; no queries run until a method is called.
        /// </summary>
        public ArgoCDDesiredResourceRepository(
            ObservabilityDbContext dbContext, 
            IDesiredResourceRepository<ArgoCDDesiredResource> inner,
            IClock clock)
        {
            this.dbContext = dbContext;
            this.inner = inner;
            this.clock = clock;
        }

        /// <summary>
        /// Like the other lookups below, this awaits the inner call and hands back its result as
        /// is, so any filtering, ordering or empty-result handling is whatever the general store
        /// does.
        /// </summary>
        public async Task<IReadOnlyCollection<ArgoCDDesiredResource>> List(
            ApplicationInstanceId applicationInstanceId,
            CancellationToken cancellationToken)
        {
            return await inner.List(applicationInstanceId, cancellationToken);
        }

        public async Task<ArgoCDDesiredResource?> Get(
            ApplicationInstanceId applicationInstanceId, 
            DesiredResourceId desiredResourceId, 
            CancellationToken cancellationToken)
        {
            return await inner.Get(applicationInstanceId, desiredResourceId, cancellationToken);
        }

        /// <summary>
        /// Unlike Get, this looks a resource up by its Kubernetes identity (name, namespace,
        /// group/version/kind) within one application instance and resource source, not by its id.
        /// </summary>
        public async Task<ArgoCDDesiredResource?> TryGet(
            Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes.KubernetesResourceName name,
            Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes.KubernetesNamespace? @namespace,
            GroupVersionKind groupVersionKind,
            ApplicationInstanceId applicationInstanceId,
            ResourceSourceId resourceSourceId,
            CancellationToken cancellationToken)
        {
            return await inner.TryGet(name, @namespace, groupVersionKind, applicationInstanceId, resourceSourceId, cancellationToken);
        }

        /// <summary>
        /// The id sequence is passed through as given; this layer does no de-duplication and no
        /// check for an empty list.
        /// </summary>
        public async Task<ICollection<ArgoCDDesiredResource>> GetMany(
            ApplicationInstanceId applicationInstanceId,
            IEnumerable<DesiredResourceId> desiredResourceIds,
            CancellationToken cancellationToken)
        {
            return await inner.GetMany(applicationInstanceId, desiredResourceIds, cancellationToken);
        }

        public async Task<ICollection<ArgoCDDesiredResource>> GetForResourceSource(
            ApplicationInstanceId applicationInstanceId,
            ResourceSourceId resourceSourceId,
            CancellationToken cancellationToken)
        {
            return await inner.GetForResourceSource(applicationInstanceId, resourceSourceId, cancellationToken);
        }
        
        /// <summary>
        /// Scoped by space rather than by application instance, so the result can span several
        /// application instances that share the resource source.
        /// </summary>
        public async Task<ICollection<ArgoCDDesiredResource>> GetAllInSpaceForResourceSource(
            Server.MessageContracts.Features.Spaces.SpaceId spaceId,
            ResourceSourceId resourceSourceId,
            CancellationToken cancellationToken)
        {
            return await inner.GetAllInSpaceForResourceSource(spaceId, resourceSourceId, cancellationToken);
        }

        /// <summary>
        /// The returned count comes from the general store.
        /// </summary>
        public async Task<int> DeleteImmediately(
            ApplicationInstanceId applicationInstanceId,
            ICollection<DesiredResourceId> idsToDelete,
            CancellationToken cancellationToken)
        {
            return await inner.DeleteImmediately(applicationInstanceId, idsToDelete, cancellationToken);
        }

        /// <summary>
        /// Matching on the relational path compares namespaces with an explicit both-NULL case,
        /// because in SQL NULL = NULL is not true. Without it, a cluster-scoped resource with no
        /// namespace would never match its existing row, and each call would insert a duplicate.
        /// WITH (HOLDLOCK) keeps the key range locked for the whole MERGE. This stops two
        /// concurrent upserts of the same key from both taking the NOT MATCHED branch. The manifest
        /// argument is not written by either path.
        /// </summary>
        public async Task<ArgoCDDesiredResource> UpsertImmediately(
            Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes.KubernetesResourceName name,
            Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes.KubernetesNamespace? kubernetesNamespace,
            GroupVersionKind groupVersionKind,
            ApplicationInstanceId applicationInstanceId,
            ResourceSourceId resourceSourceId,
            Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes.ManifestWithSensitiveValues manifest,
            CancellationToken cancellationToken)
        {
            // ExecuteSqlAsync turns each interpolated value into a SQL parameter, so names and
            // namespaces are never spliced into the statement text.
            // EF Core's InMemory provider (which the context runs on here) runs no SQL: there the same
            // update or insert is made through the context.
            if (!dbContext.Database.IsRelational())
            {
                // Same key as the MERGE ON clause: the seven fields, with GroupVersionKind
                // compared part by part. OfType limits the search to ArgoCD entities, where the
                // MERGE compares ResourceSourceType instead.
                var existing = await dbContext.DesiredResources.OfType<ArgoCDDesiredResource>()
                    .FirstOrDefaultAsync(r => r.Name == name && r.KubernetesNamespace == kubernetesNamespace && r.GroupVersionKind.Group == groupVersionKind.Group && r.GroupVersionKind.Version == groupVersionKind.Version
                                              && r.GroupVersionKind.Kind == groupVersionKind.Kind && r.ApplicationInstanceId == applicationInstanceId && r.ResourceSourceId == resourceSourceId, cancellationToken);
                // The entity stores LastUpdated as a NodaTime Instant, so the clock's
                // DateTimeOffset is converted here. The SQL branch passes the DateTimeOffset
                // straight in as a parameter.
                var now = NodaTime.Instant.FromDateTimeOffset(clock.GetUtcTime());
                // With no match, a new entity gets a fresh sequential GUID id, matching the MERGE
                // insert. With a match, only LastUpdated changes, matching the MERGE update; it is
                // set through the change tracker so SaveChanges writes it.
                if (existing == null)
                    dbContext.Add(new ArgoCDDesiredResource(new DesiredResourceId(SequentialGuidValueGenerator.Single()), name, kubernetesNamespace!, groupVersionKind, applicationInstanceId, resourceSourceId, now));
                else
                    dbContext.Entry(existing).Property(r => r.LastUpdated).CurrentValue = now;
                // Must come before the read-back below, which uses AsNoTracking and so queries the
                // store rather than tracked entities. Without the save, a newly added row would
                // not be found and the method would throw.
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
       AND dest.ResourceSourceType = {"ArgoCDApplication"}
)
WHEN MATCHED THEN
   UPDATE SET LastUpdated = {clock.GetUtcTime()}
WHEN NOT MATCHED THEN
   INSERT (Id, Name, KubernetesNamespace, GroupVersionKind_Group, GroupVersionKind_Version, GroupVersionKind_Kind, ApplicationInstanceId, ResourceSourceId, ResourceSourceType, LastUpdated)
   VALUES ({SequentialGuidValueGenerator.Single()}, src.Name, src.KubernetesNamespace, src.GroupVersionKind_Group, src.GroupVersionKind_Version, src.GroupVersionKind_Kind, src.ApplicationInstanceId, src.ResourceSourceId, {"ArgoCDApplication"}, {clock.GetUtcTime()});", cancellationToken);

            // The record is read back because the MERGE returns only an affected-row count, not
            // the row.
            var argoCDDesiredResource = await dbContext.DesiredResources.AsNoTracking().OfType<ArgoCDDesiredResource>()
                .FirstOrDefaultAsync(desiredResource =>
                    desiredResource.Name == name &&
                    desiredResource.KubernetesNamespace == kubernetesNamespace &&
                    desiredResource.GroupVersionKind.Group == groupVersionKind.Group &&
                    desiredResource.GroupVersionKind.Version == groupVersionKind.Version &&
                    desiredResource.GroupVersionKind.Kind == groupVersionKind.Kind &&
                    desiredResource.ApplicationInstanceId == applicationInstanceId &&
                    desiredResource.ResourceSourceId == resourceSourceId,
                    cancellationToken);

            // If the row is not there right after the MERGE, the caller gets an exception instead
            // of a null result.
            if (argoCDDesiredResource == null)
            {
                // A plain Exception is thrown, so callers that want to handle this case have to
                // catch the base type.
                throw new Exception("Desired resource failed to be created");
            }
            
            // The entity was loaded with AsNoTracking, so later changes a caller makes to it are
            // not saved by this context's SaveChanges.
            return argoCDDesiredResource;
        }
    }
}
