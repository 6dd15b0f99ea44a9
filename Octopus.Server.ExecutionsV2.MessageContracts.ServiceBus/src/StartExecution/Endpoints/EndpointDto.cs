/*
 * Base shape of a machine endpoint in a start-execution message, holding the target type,
 * capability flags, default worker pool, proxy, thumbprint, account and action container. Each
 * endpoint kind derives from it and passes these same eleven values through its own constructor
 * before adding its own fields. StepPackageEndpointDto instead goes through the protected
 * parameterless constructor, which leaves all of these at their defaults.
 */
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution.Endpoints;

public class EndpointDto
{
    // For StepPackageEndpointDto, which declares no constructor of its own.
    protected EndpointDto()
    {
    }

    /// <summary>
    /// Five parameters are bool and four are string, so an argument swapped in a derived
    /// constructor still compiles. Each subclass must keep this exact parameter order.
    /// </summary>
    public EndpointDto(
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
        string accountId)
    {
        DeploymentTargetType = deploymentTargetType;
        HasDeploymentJournal = hasDeploymentJournal;
        AcquiresContainerDependencies = acquiresContainerDependencies;
        HasExpandableCertificate = hasExpandableCertificate;
        RunsOnWorker = runsOnWorker;
        ScriptConsoleSupported = scriptConsoleSupported;
        DefaultWorkerPoolId = defaultWorkerPoolId;
        ProxyId = proxyId;
        ThumbPrint = thumbPrint;
        AccountId = accountId;
        DeploymentActionContainer = deploymentActionContainer;
    }

    /// <summary>
    /// The private setters mean only this class assigns these values; derived types and callers can
    /// only read them.
    /// </summary>
    public DeploymentTargetType DeploymentTargetType { get; private set; }
    public bool HasDeploymentJournal { get; private set; }
    public bool AcquiresContainerDependencies { get; private set; }
    public bool HasExpandableCertificate { get; private set; }
    public bool RunsOnWorker { get; private set; }
    public bool ScriptConsoleSupported { get; private set; }
    public string DefaultWorkerPoolId { get; private set; }
    public string ProxyId { get; private set; }
    public string ThumbPrint { get; private set; }
    public string AccountId { get; private set; }
    public DeploymentActionContainer DeploymentActionContainer { get; private set; }
}
