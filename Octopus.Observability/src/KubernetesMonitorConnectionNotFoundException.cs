/*
 * Exception for a failed connection to a Kubernetes Monitor. It can only be created through
 * ForKubernetesMonitor, which puts the installation id in the message and keeps the underlying
 * failure as the inner exception; every instance also carries a troubleshooting HelpLink.
 */
using Octopus.Server.MessageContracts.Features.Observability;
using Octopus.Shared.Links;

namespace Octopus.Observability;

public sealed class KubernetesMonitorConnectionNotFoundException : Exception
{
    private KubernetesMonitorConnectionNotFoundException(string message, Exception innerException) : base(message, innerException)
    {
        HelpLink = OctoLink.Create("K8sMonitorCxnTroubleshooting");
    }

    public static KubernetesMonitorConnectionNotFoundException ForKubernetesMonitor(KubernetesMonitorInstallationId installationId, Exception innerException)
    {
        return new KubernetesMonitorConnectionNotFoundException($"Failed to establish connection with Kubernetes Monitor (Monitor Id: {installationId.Value:D}).", innerException);
    }
}
