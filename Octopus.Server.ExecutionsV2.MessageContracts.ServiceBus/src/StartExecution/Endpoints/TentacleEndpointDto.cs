/*
 * Abstract base for Tentacle endpoints that are located by a Uri; the listening and polling kinds
 * derive from it. It forwards the eleven shared values to EndpointDto and adds only the Uri, which
 * has a private setter.
 */
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution.Endpoints;

public abstract class TentacleEndpointDto : EndpointDto
{
    /// <summary>
    /// Protected because the class is abstract; derived types call it by position, so their
    /// argument order must match this one.
    /// </summary>
    protected TentacleEndpointDto(
        DeploymentTargetType deploymentTargetType,
        bool hasDeploymentJournal,
        bool acquiresContainerDependencies,
        bool hasExpandableCertificate,
        bool runsOnWorker,
        bool scriptConsoleSupported,
        DeploymentActionContainer deploymentActionContainer,
        string defaultWorkerPoolId,
        string proxyId,
        string thumbPrint,
        string accountId,
        Uri uri
    ) : base(
        deploymentTargetType,
        hasDeploymentJournal,
        acquiresContainerDependencies,
        hasExpandableCertificate,
        runsOnWorker,
        scriptConsoleSupported,
        deploymentActionContainer,
        defaultWorkerPoolId,
        proxyId,
        thumbPrint,
        accountId)
    {
        Uri = uri;
    }

    public Uri Uri { get; private set; }
}
