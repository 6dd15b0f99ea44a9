/*
 * Builds an ITSM execution context from one of three sources: a deployment id, a runbook id or an
 * execution.
 */
using Octopus.Core.Model.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition;

public interface IItsmContextBuilder<TContextType> where TContextType : ItsmExecutionContext
{
    Task<TContextType> Create(DeploymentId deploymentId, CancellationToken cancellationToken);
    Task<TContextType> Create(string runbookId, CancellationToken cancellationToken);
    Task<TContextType> Create(IExecution execution, CancellationToken cancellationToken);
}
