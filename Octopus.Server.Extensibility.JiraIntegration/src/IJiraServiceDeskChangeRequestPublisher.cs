/*
 * Declares one cancellable operation that takes a deployment id and service id and returns a
 * JiraDeploymentPublishResult.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

namespace Octopus.Server.Extensibility.JiraIntegration.API;

public interface IJiraServiceDeskChangeRequestPublisher
{
    Task<JiraDeploymentPublishResult> Execute(DeploymentId deploymentId, string serviceId, CancellationToken cancellationToken);
}
