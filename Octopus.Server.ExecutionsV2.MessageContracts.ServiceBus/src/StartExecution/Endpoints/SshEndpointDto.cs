/*
 * Endpoint for a machine reached over SSH. It passes the eleven shared endpoint values to
 * EndpointDto and adds the host, port, host fingerprint, host key algorithm and a .NET Core
 * platform string.
 */
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution.Endpoints;

public class SshEndpointDto : EndpointDto
{
    public SshEndpointDto(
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
        string host,
        int port,
        string fingerprint,
        string hostKeyAlgorithm,
        string dotNetCorePlatform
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
        // No checks are made here, so any int is stored as the port, including zero or a negative
        // value.
        Host = host;
        Port = port;
        Fingerprint = fingerprint;
        HostKeyAlgorithm = hostKeyAlgorithm;
        DotNetCorePlatform = dotNetCorePlatform;
    }

    /// <summary>
    /// Host and Port have public setters and can be changed after construction; the other three
    /// values below cannot.
    /// </summary>
    public string Host { get; set; }
    public int Port { get; set; }
    public string Fingerprint { get; private set; }
    public string HostKeyAlgorithm { get; private set; }
    public string DotNetCorePlatform { get; private set; }
}
