/*
 * Endpoint for an offline drop target. Besides the eleven shared endpoint values, which it passes
 * to EndpointDto by position, it carries the drop destination, a password held as a
 * SensitiveString, and two directory paths.
 */
using Octopus.Data.Model;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution.Endpoints;

public class OfflineDropEndpointDto : EndpointDto
{
    public OfflineDropEndpointDto(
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
        OfflineDropDestinationDto offlineDropDestination,
        SensitiveString sensitiveVariablesEncryptionPassword,
        string applicationsDirectory,
        string octopusWorkingDirectory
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
        // Only the destination keeps a private setter; the other three values set below can be
        // replaced later through their public setters.
        OfflineDropDestination = offlineDropDestination;
        SensitiveVariablesEncryptionPassword = sensitiveVariablesEncryptionPassword;
        ApplicationsDirectory = applicationsDirectory;
        OctopusWorkingDirectory = octopusWorkingDirectory;
    }

    public OfflineDropDestinationDto OfflineDropDestination { get; private set; }
    /// <summary>
    /// These three setters are public, so any holder of the message can change the password or the
    /// directories after construction.
    /// </summary>
    public SensitiveString SensitiveVariablesEncryptionPassword { get; set; }
    public string ApplicationsDirectory { get; set; }
    public string OctopusWorkingDirectory { get; set; }
}
