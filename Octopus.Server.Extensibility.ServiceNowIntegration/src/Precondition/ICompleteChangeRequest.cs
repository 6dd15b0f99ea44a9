using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.Projects;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Precondition
{
    /// <summary>
    /// Contract for an asynchronous completion step run for an execution, cancellable through the
    /// token.
    /// </summary>
    public interface ICompleteChangeRequest
    {
        Task Complete(IExecution execution, CancellationToken ctx);
    }
}
