/*
 * Finds the most suitable existing change for an execution context, returning null when there is
 * none.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Server.Extensibility.ITSM.Core.Model;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition;

public interface IChangeRequestResolver<TChangeRequest, in TDeploymentContext> where TChangeRequest : CreateChangeRequest
                                                                               where TDeploymentContext : ItsmExecutionContext
{
    Task<Change?> FindBestChange(TDeploymentContext context, CancellationToken ctx);
}
