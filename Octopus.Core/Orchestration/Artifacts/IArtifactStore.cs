/*
 * Persists an artifact's content and its record, taking the content either from a file path on
 * disk or from a Halibut data stream.
 */
using System.Threading;
using System.Threading.Tasks;
using Halibut;
using Octopus.Core.Model.Artifacts;
using Octopus.Core.Model.ServerTasks;

namespace Octopus.Core.Orchestration.Artifacts;

/// <summary>Stores an artifact with its content.</summary>
public interface IArtifactStore
{
    Task Save(Artifact artifact, string localFilePath, CancellationToken cancellationToken);
    Task Save(Artifact artifact, DataStream content, CancellationToken cancellationToken);
}
