/*
 * Endpoint for a Kubernetes-hosted Tentacle. It forwards the eleven shared endpoint values to
 * EndpointDto unchanged. It derives from EndpointDto rather than TentacleEndpointDto, so it has no
 * Uri of its own; address, thumbprint and communication mode come from one
 * TentacleEndpointConfigurationDto instead.
 */
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution.Endpoints;

public class KubernetesTentacleEndpointDto : EndpointDto
{
    public KubernetesTentacleEndpointDto(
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
        TentacleEndpointConfigurationDto tentacleEndpointConfiguration
    ) : base(deploymentTargetType,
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
        // The configuration's Thumbprint and the base ThumbPrint come from separate arguments, and
        // nothing here keeps them equal.
        TentacleEndpointConfiguration = tentacleEndpointConfiguration;
    }

    public TentacleEndpointConfigurationDto TentacleEndpointConfiguration { get; private set; }
}
