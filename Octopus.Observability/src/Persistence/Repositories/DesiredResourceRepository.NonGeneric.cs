/*
 * Stores and reads desired Kubernetes resource rows through an EF Core context, where each row is
 * identified by name, namespace, group/version/kind, application instance and machine. Manifests
 * are kept apart in a manifest repository under a key derived from the row. UpsertImmediately
 * merges the row with raw SQL, reads it back, then writes the manifest. DeleteImmediately removes
 * manifests first and then rows. GetResourcesThatAreNotDeployedInTheLatestDeployment yields the
 * ids and machines of rows left from older deployments of one instance, and GetAnalyticInformation
 * summarises rows per instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using NodaTime;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Model.Exceptions;
using Octopus.Data.Model;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Time;

namespace Octopus.Observability.Persistence.Repositories;

/// <summary>
/// Per-instance summary built by GetAnalyticInformation: how many rows the instance has, plus its
/// distinct deployment and machine ids.
/// </summary>
public class DesiredResourcesAnalyticInformation
{
    public DesiredResourcesAnalyticInformation(int desiredResourcesCount, ICollection<DeploymentId> relatedDeploymentIds, ICollection<MachineId> RelatedMachineIds)
    {
        DesiredResourcesCount = desiredResourcesCount;
        RelatedDeploymentIds = relatedDeploymentIds;
        this.RelatedMachineIds = RelatedMachineIds;
    }

    public int DesiredResourcesCount { get; init; }
    public ICollection<DeploymentId> RelatedDeploymentIds { get; init; }
    public ICollection<MachineId> RelatedMachineIds { get; init; }
}

public class DesiredResourceRepository : IDesiredResourceRepository
{
    readonly ObservabilityDbContext dbContext;
    readonly IClock clock;
    readonly IManifestRepository manifestRepository;
    
    /// <summary>
    /// The manifest store is held through the IManifestRepository field, and only its
    /// TryWriteManifest and TryDeleteManifest calls are used here.
    /// </summary>
    public DesiredResourceRepository(ObservabilityDbContext dbContext, IClock clock, IAttachmentStoreManifestRepository manifestRepository)
    {
        this.dbContext = dbContext;
        this.clock = clock;
        this.manifestRepository = manifestRepository;
    }

    public async Task<IReadOnlyCollection<DesiredResource>> List(ApplicationInstanceId applicationInstanceId, CancellationToken cancellationToken)
    {
        // Yields an empty array when the instance has no rows; the returned entities are tracked
        // by the context.
        var query = await dbContext.DesiredResources.Where(desiredResource => desiredResource.ApplicationInstanceId == applicationInstanceId).ToArrayAsync(cancellationToken);
        return query;
    }

    public async Task<DesiredResource> Get(DesiredResourceId desiredResourceId, CancellationToken cancellationToken)
    {
        // FirstAsync throws when no row has this id, unlike TryGet, which returns null.
        var desiredResource = await dbContext.DesiredResources.Where(desiredResource => desiredResource.Id == desiredResourceId).FirstAsync(cancellationToken);
        return desiredResource;
    }

    public async Task<DesiredResource?> TryGet(KubernetesResourceName name, KubernetesNamespace? @namespace, GroupVersionKind groupVersionKind, ApplicationInstanceId applicationInstanceId, MachineId machineId, CancellationToken cancellationToken)
    {
        // Matches on the same seven-part identity that the MERGE in UpsertImmediately uses, so the
        // two methods find the same row.
        var desiredResource = await dbContext.DesiredResources.Where(desiredResource =>
                desiredResource.Name == name
                && desiredResource.KubernetesNamespace == @namespace
                && desiredResource.GroupVersionKind.Group == groupVersionKind.Group
                && desiredResource.GroupVersionKind.Version == groupVersionKind.Version
                && desiredResource.GroupVersionKind.Kind == groupVersionKind.Kind
                && desiredResource.ApplicationInstanceId == applicationInstanceId
                && desiredResource.MachineId == machineId)
            .FirstOrDefaultAsync(cancellationToken);
        return desiredResource;
    }

    public async Task<ICollection<DesiredResource>> GetMany(IEnumerable<DesiredResourceId> desiredResourceIds, CancellationToken cancellationToken)
    {
        // desiredResourceIds is enumerated twice, once inside the query and again by Except below,
        // so a lazily built sequence is evaluated twice.
        var resources = await dbContext.DesiredResources
            .Where(r => desiredResourceIds.Contains(r.Id))
            .ToListAsync(cancellationToken);

        // Asking for A, B and C when only A and C exist gives missing = [B], and the exception
        // lists B. Except yields distinct values, so duplicate ids in the input cause no error,
        // and an empty input returns an empty list.
        var missing = desiredResourceIds.Except(resources.Select(r => r.Id)).ToArray();
        if (missing.Length == 0)
        {
            return resources;
        }

        throw new EntityNotFoundException()
            .WithEntityType<DesiredResource>()
            .WithEntityIds(missing);
    }

    public async Task<ICollection<DesiredResource>> GetForMachine(SpaceId spaceId, MachineId machineId, CancellationToken cancellationToken)
    {
        // This query is not run on its own; it is composed into the next one as a subquery, so the
        // space filter and the machine filter go to the database in one round trip.
        var applicationInstanceIdsInSpace = dbContext.ApplicationInstances
            .Where(a => a.SpaceId == spaceId)
            .Select(a => a.Id);
        var resources = await dbContext.DesiredResources
            .Where(r => r.MachineId == machineId && applicationInstanceIdsInSpace.Contains(r.ApplicationInstanceId))
            .ToListAsync(cancellationToken);

        return resources;
    }
    

    public async Task<DesiredResource> UpsertImmediately(KubernetesResourceName name, KubernetesNamespace? kubernetesNamespace, GroupVersionKind groupVersionKind, ApplicationInstanceId applicationInstanceId, MachineId machineId, DeploymentId deploymentId, ManifestWithSensitiveValues? manifest, CancellationToken cancellationToken)
    {
        // HOLDLOCK keeps the match check and the insert atomic, so concurrent upserts of the same
        // identity do not insert two rows. The namespace test needs its explicit IS NULL pair
        // because NULL = NULL is not true in SQL. On a match only DeploymentId and LastUpdated
        // change; a new Id is generated only on insert. ExecuteSqlAsync sends the interpolated
        // values as parameters.
        await dbContext.Database.ExecuteSqlAsync($@"MERGE INTO [Observability].[DesiredResources] WITH (HOLDLOCK) AS dest
USING (VALUES ({name.Value}, {kubernetesNamespace?.Value}, {groupVersionKind.Group}, {groupVersionKind.Version}, {groupVersionKind.Kind}, {applicationInstanceId.Value}, {machineId.Value}))
AS src (Name, KubernetesNamespace, GroupVersionKind_Group, GroupVersionKind_Version, GroupVersionKind_Kind, ApplicationInstanceId, MachineId)
ON (
   dest.Name = src.Name
       AND (dest.KubernetesNamespace = src.KubernetesNamespace OR (dest.KubernetesNamespace IS NULL AND src.KubernetesNamespace IS NULL))
       AND dest.GroupVersionKind_Group = src.GroupVersionKind_Group
       AND dest.GroupVersionKind_Version = src.GroupVersionKind_Version
       AND dest.GroupVersionKind_Kind = src.GroupVersionKind_Kind
       AND dest.ApplicationInstanceId = src.ApplicationInstanceId
       AND dest.MachineId = src.MachineId
)
WHEN MATCHED THEN
   UPDATE SET DeploymentId = {deploymentId.Value}, LastUpdated = {clock.GetUtcTime()}
WHEN NOT MATCHED THEN
   INSERT (Id, Name, KubernetesNamespace, GroupVersionKind_Group, GroupVersionKind_Version, GroupVersionKind_Kind, ApplicationInstanceId, MachineId, DeploymentId, LastUpdated)
   VALUES ({SequentialGuidValueGenerator.Single()}, src.Name, src.KubernetesNamespace, src.GroupVersionKind_Group, src.GroupVersionKind_Version, src.GroupVersionKind_Kind, src.ApplicationInstanceId, src.MachineId, {deploymentId.Value}, {clock.GetUtcTime()});", cancellationToken);
    
        // The row is read back because ExecuteSqlAsync returns only an affected-row count.
        // AsNoTracking leaves the returned entity detached from the context.
        var desiredResource = await dbContext.DesiredResources.AsNoTracking().FirstOrDefaultAsync(desiredResource =>
                desiredResource.Name == name
                && desiredResource.KubernetesNamespace == kubernetesNamespace
                && desiredResource.GroupVersionKind.Group == groupVersionKind.Group
                && desiredResource.GroupVersionKind.Version == groupVersionKind.Version
                && desiredResource.GroupVersionKind.Kind == groupVersionKind.Kind
                && desiredResource.ApplicationInstanceId == applicationInstanceId
                && desiredResource.MachineId == machineId, cancellationToken);

        if (desiredResource is null)
        {
            throw new Exception("Desired resource failed to be created");
        }

        // The manifest is written only after the row exists, because its key comes from the stored
        // resource. A null manifest leaves any earlier manifest for the row untouched.
        if (manifest != null)
        {
            await manifestRepository.TryWriteManifest(desiredResource.GetManifestAttachmentKey(), manifest, cancellationToken);        
        }
        
        return desiredResource;
    }

    public async Task<PrunedDesiredResourcesResult?> GetResourcesThatAreNotDeployedInTheLatestDeployment(DeploymentId referenceDeploymentId, CancellationToken cancellationToken)
    {
        // The reference deployment is used only to find which application instance it touched; if
        // no row carries it, there is nothing to prune.
        var relatedApplicationInstanceId = await dbContext.DesiredResources
            .Where(r => r.DeploymentId == referenceDeploymentId)
            .Select(r => r.ApplicationInstanceId)
            .FirstOrDefaultAsync(cancellationToken);
        if (relatedApplicationInstanceId is null)
        {
            return null;
        }
        // The latest deployment is the one on the most recently updated row of the instance, since
        // every upsert stamps LastUpdated. For example, r1 (D1, 10:00) and r2 (D2, 10:05) give D2
        // as latest, so r1 is reported as unwanted.
        var latestDeploymentId = await dbContext.DesiredResources
            .Where(r => r.ApplicationInstanceId == relatedApplicationInstanceId)
            .OrderByDescending(r => r.LastUpdated)
            .Select(r => r.DeploymentId)
            .FirstOrDefaultAsync(cancellationToken);
        if (latestDeploymentId is null)
        {
            return null;
        }

        // Every row of the instance whose deployment is not the latest. This can be empty, in
        // which case a result with empty collections is still returned.
        var query = dbContext.DesiredResources
            .Where(r =>
                r.ApplicationInstanceId == relatedApplicationInstanceId
                && r.DeploymentId != latestDeploymentId
            );


        var latestRelatedResources = await query
            .Select(r => new { r.Id, r.MachineId })
            .ToArrayAsync(cancellationToken);

        // Machine ids are not deduplicated: there is one per unwanted row, in the same order as
        // the resource ids.
        return new PrunedDesiredResourcesResult(relatedApplicationInstanceId,
            latestRelatedResources.Select(r => r.Id).ToArray(), 
            latestRelatedResources.Select(r => r.MachineId).ToArray(),
            latestDeploymentId);
    }

    public async Task<int> DeleteImmediately(ApplicationInstanceId applicationInstanceId, ICollection<DesiredResourceId> idsToDelete, CancellationToken cancellationToken)
    {
        // Manifests are deleted one at a time, before the rows. Each key is built from the
        // instance and the id, so no row has to be loaded first.
        foreach (var desiredResourceId in idsToDelete)
        {
            await this.manifestRepository.TryDeleteManifest(DesiredResource.GetManifestAttachmentKey(applicationInstanceId, desiredResourceId),
                cancellationToken);
        }
        // ExecuteDeleteAsync deletes directly in the database, bypassing the change tracker, and
        // returns the number of rows removed. Ids that do not belong to this instance are not
        // deleted.
        return await dbContext.DesiredResources
                .Where(r => r.ApplicationInstanceId == applicationInstanceId && idsToDelete.Contains(r.Id))
                .ExecuteDeleteAsync(cancellationToken);
    }

    public async Task<Dictionary<ApplicationInstanceId, DesiredResourcesAnalyticInformation>> GetAnalyticInformation(ICollection<ApplicationInstanceId> applicationInstanceIds, CancellationToken cancellationToken)
    {
        // Instances with no rows are absent from the dictionary rather than mapped to a zero
        // count.
        return await dbContext.DesiredResources.AsNoTracking().Where(r => applicationInstanceIds.Contains(r.ApplicationInstanceId))
            .GroupBy(res => res.ApplicationInstanceId)
            .ToDictionaryAsync(group => group.Key, group => new DesiredResourcesAnalyticInformation(
                group.Count(),
                group.Select(g => g.DeploymentId).Distinct().ToArray(),
                group.Select(g => g.MachineId).Distinct().ToArray()), cancellationToken);
    }

    /// <summary>
    /// Result of the prune lookup: the instance, the ids of its rows from older deployments with
    /// their machines, and the deployment treated as latest.
    /// </summary>
    public record PrunedDesiredResourcesResult(
        ApplicationInstanceId ApplicationInstanceId,
        ICollection<DesiredResourceId> UnwantedDesiredResourceIds,
        ICollection<MachineId> RelatedMachineIds,
        DeploymentId LatestDeploymentId
    );
}
