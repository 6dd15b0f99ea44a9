/*
 * A runbook run as messages carry it: its id, space, project, snapshot id, frozen process id and
 * server task id. All six are required at initialisation.
 */
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookRuns;

public class RunbookRunResource
{
    public required string Id { get; init; }
    public required SpaceId SpaceId { get; init; }
    public required ProjectId ProjectId { get; init; }
    public required string RunbookSnapshotId { get; init; }
    public required string FrozenRunbookProcessId { get; init; }
    public required ServerTaskId TaskId { get; init; }
}
