/*
 * Creates export and import server tasks with their arguments filled in; ServerTaskFactory builds
 * the task but does not store it, so the caller must save or queue it.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Resources;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Orchestration.ServerTasks;

/// <summary>Builds the server tasks that the handlers queue, with their arguments.</summary>
public interface IServerTaskFactory
{
    Task<ServerTask> ExportProjects(SpaceId spaceId, Project[] projects, SensitiveString password, CancellationToken cancellationToken);
    Task<ServerTask> ImportProjects(SpaceId spaceId, ProjectImportSource importSource, SensitiveString password, CancellationToken cancellationToken);
}
