/*
 * Polling Tentacle endpoint that adds no members. It forwards all twelve arguments, the shared
 * endpoint values plus the Uri, to TentacleEndpointDto. It has the same members as
 * ListeningTentacleEndpointDto, so only the runtime type marks it as polling.
 */
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution.Endpoints;

public class PollingTentacleEndpointDto : TentacleEndpointDto
{
    /// <summary>
    /// Arguments are passed by position, so this order must match TentacleEndpointDto's constructor
    /// exactly.
    /// </summary>
    public PollingTentacleEndpointDto(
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
        accountId,
        uri)
    {
    }
}
