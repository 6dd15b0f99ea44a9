/*
 * Imports artifacts matched by file name plus UTC creation ticks rather than by ID, because the
 * same key can be computed from both source and destination documents. Conversion remaps the
 * environment, project, tenant and server task references. When a required reference cannot be
 * remapped, the artifact is dropped and counted as a missing dependency.
 */
using FluentValidation;
using Octopus.Core.Model.ServerTasks;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Shared.Util;

namespace Octopus.Migrator.Core.DocumentImporters;

public class ArtifactImporter : ConventionBasedImporter<Artifact>
{
    public ArtifactImporter(IValidator<Artifact> validator, ISystemLog systemLog)
        : base(systemLog, validator) { }

    public override KeyAndOwner GetKeyForSource(ImportedDocument source, ImportContext context)
    {
        var sourceArtifact = source.Import<Artifact>();
        var keyDest = MakeKey(sourceArtifact);

        return new KeyAndOwner
        {
            Key = new(source.SourceSpaceId, keyDest), OwnerId = null
        };
    }

    public override string GetKeyForDestination(Artifact destination)
    {
        return MakeKey(destination);
    }

    /// <summary>
    /// For example, a file named log.txt created at 100 UTC ticks gives the key log.txt_100; using
    /// UtcTicks means the same instant recorded with different offsets still yields one key.
    /// </summary>
    static string MakeKey(Artifact artifact)
        => $"{artifact.Filename}_{artifact.Created.UtcTicks}";

    protected override Artifact Convert(ImportedDocument source, ImportContext context, string destinationId, Artifact? existing)
    {
        var destination = base.Convert(source, context, destinationId, existing);
        // The tenant ID is captured before remapping so the check below can tell an artifact that
        // never had a tenant from one whose tenant failed to remap.
        var preRemappedTenantId = destination.TenantId;
        destination.EnvironmentId = RemapOrLogWarning(context, destination.EnvironmentId?.Value, source.SourceId, source.SourceSpaceId)
            .ToDeploymentEnvironmentId();
        destination.ProjectId = RemapOrLogWarning(context, destination.ProjectId?.Value, source.SourceId, source.SourceSpaceId)
            .ToProjectId();
        destination.TenantId = RemapOrLogWarning(context, preRemappedTenantId?.Value, source.SourceId, source.SourceSpaceId)
            .ToTenantId();
        destination.ServerTaskId = RemapOrLogWarning(context, destination.ServerTaskId, source.SourceId, source.SourceSpaceId);

        // Need to ensure that we're not associating with items that haven't been migrated
        var missingDeps = new[]
        {
            (failed: destination.ProjectId == null, name: "project"),
            (failed: destination.EnvironmentId == null, name: "environment"),
            (failed: destination.TenantId == null && preRemappedTenantId != null, name: "tenant"),
            (failed: destination.ServerTaskId == null, name: "server task"),
        }.Where(x => x.failed).Select(x => x.name).ToArray();

        // After the warning is logged and counted, the artifact is skipped by returning null
        // rather than returned with references to items that were not migrated.
        if (missingDeps.Any())
        {
            this.SystemLog.Warn($"  Skipping {source.SourceId} because it is missing: {missingDeps.AndList()}");
            context.Result.Increment(ReplaceStatus.MissingDependencies, typeof(Artifact).Name);
            return null!;
        }

        return destination;
    }
}
