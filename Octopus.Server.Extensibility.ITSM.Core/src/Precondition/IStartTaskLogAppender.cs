/*
 * Appends ITSM-related output for an execution to its task log asynchronously.
 */
using Octopus.Core.Model.Projects;
using Octopus.Server.Extensibility.HostServices.Diagnostics;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition;

public interface IStartTaskLogAppender
{
    Task AppendToTaskLog(IExecution execution, ITaskLog taskLog, CancellationToken ctx);
}
