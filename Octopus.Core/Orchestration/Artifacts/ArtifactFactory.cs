/*
 * Builds an Artifact record for a file a server task produced: it takes the space from the task,
 * allocates a new artifact id and stamps the current UTC time.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Artifacts;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Persistence;
using Octopus.Server.MessageContracts.Features.ServerTasks;
using Octopus.Time;

namespace Octopus.Core.Orchestration.Artifacts;

/// <summary>An artifact gets a new id and the space of its task.</summary>
public class ArtifactFactory(IDocumentStore<Artifact, string> artifacts, IReadOnlyDocumentStore<ServerTask, string> tasks, IClock clock) : IArtifactFactory
{
    public async Task<Artifact> Create(ServerTaskId serverTaskId, string filename, string logCorrelationId, CancellationToken cancellationToken)
    {
        // The task's space is not known in advance, so the lookup spans every space partition.
        var task = await tasks.ForAllSpacePartitions().GetAsync(serverTaskId.Value, cancellationToken);
        return new Artifact(await artifacts.AllocateId(cancellationToken), task.SpaceId, serverTaskId, filename, logCorrelationId, clock.GetUtcTime());
    }
}
