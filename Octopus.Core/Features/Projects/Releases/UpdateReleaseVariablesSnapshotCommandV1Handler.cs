/*
 * Loads the release and its project, reads the project's current variable set, and stores a new
 * frozen copy of it. The release is then pointed at the copy and updated. The copy is added before
 * the release is updated with its id, and the previous snapshot document is not touched here.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.Variables;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases;

namespace Octopus.Core.Features.Projects.Releases;

/// <summary>Takes the release's snapshot of its project's variables again: a frozen copy of the project's variable set as it is now.</summary>
public class UpdateReleaseVariablesSnapshotCommandV1Handler(
    IDocumentStore<Release, ReleaseId> releases,
    IReadOnlyDocumentStore<Project, string> projects,
    IDocumentStore<VariableSet, VariableSetIdentifier> variableSets)
    : IHandleCommand<UpdateReleaseVariablesSnapshotCommandV1, UpdateReleaseVariablesSnapshotResponseV1>
{
    public async Task<UpdateReleaseVariablesSnapshotResponseV1> Handle(UpdateReleaseVariablesSnapshotCommandV1 command, CancellationToken cancellationToken)
    {
        var release = await releases.GetAsync(command.ReleaseId!, cancellationToken);
        var project = await projects.GetAsync(release.ProjectId.Value, cancellationToken);
        // An explicit variable set id on the project is used if present, and otherwise one is
        // derived from the project id. A missing set still yields a snapshot, which is empty with
        // version 0.
        var variables = await variableSets.GetOrNullAsync(project.VariableSetId is { } id ? new VariableSetDatabaseId(id) : VariableSetDatabaseId.DeriveFromProjectId(release.ProjectId), cancellationToken);

        var snapshot = new ProjectVariables(await variableSets.AllocateId(cancellationToken)) { IsFrozen = true, Version = variables?.Version ?? 0 };
        snapshot.ChangeSpaceId(project.SpaceId);
        snapshot.ChangeOwnerId(project.Id);
        if (variables != null)
            snapshot.ReplaceAllVariables(variables.Variables);
        await variableSets.Add(snapshot, cancellationToken);

        release.ProjectVariableSetSnapshotId = snapshot.Id.Value;
        await releases.Update(release, cancellationToken);
        // The response carries the release's id, version and project, not the snapshot.
        return new UpdateReleaseVariablesSnapshotResponseV1(new ReleaseResource { Id = release.Id, Version = release.Version, ProjectId = release.ProjectId });
    }
}
