/*
 * Produces an IItsmChangeService for a given execution context, so each context can get a service
 * for its own change-request type.
 */
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.ITSM.Core.Model;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;

namespace Octopus.Server.Extensibility.ITSM.Core;

public interface IChangeServiceFactory<TChangeRequest, in TDeploymentContext>
    where TChangeRequest : CreateChangeRequest
    where TDeploymentContext : ItsmExecutionContext
{
    Task<IItsmChangeService<TChangeRequest>> Create(TDeploymentContext context, CancellationToken cancellationToken);
}
