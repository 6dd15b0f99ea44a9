/*
 * Builds a provider-specific change request for a given title and execution context, possibly
 * asynchronously.
 */
using Octopus.Server.Extensibility.ITSM.Core.Model;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;

namespace Octopus.Server.Extensibility.ITSM.Core;

public interface IChangeRequestFactory<TChangeRequest, in TDeploymentContext>
    where TChangeRequest : CreateChangeRequest
    where TDeploymentContext : ItsmExecutionContext
{
    Task<TChangeRequest> Create(string title, TDeploymentContext context, CancellationToken ctx);
}
