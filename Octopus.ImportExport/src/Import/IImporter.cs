/*
 * Runs an import from task arguments, logging to a task log and honouring cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Features.ServerTasks.TaskArguments;
using Octopus.Core.Model.Projects;
using Octopus.Server.Extensibility.HostServices.Diagnostics;

namespace Octopus.ImportExport.Import
{
    public interface IImporter
    {
        Task Import(ImportTaskArguments taskArguments, ITaskLog taskLog, CancellationToken cancellationToken);
    }
}
