using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Artifacts;
using Octopus.Core.Model.ServerTasks;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Core.Orchestration.Artifacts;

/// <summary>Creates the artifact record of a file that a server task produces.</summary>
public interface IArtifactFactory
{
    Task<Artifact> Create(ServerTaskId serverTaskId, string filename, string logCorrelationId, CancellationToken cancellationToken);
}
