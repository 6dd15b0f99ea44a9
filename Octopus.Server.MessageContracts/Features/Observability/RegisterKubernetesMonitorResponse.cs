namespace Octopus.Server.MessageContracts.Features.Observability;

public class RegisterKubernetesMonitorResponse(KubernetesMonitorResource resource, string serverCertificateThumbprint)
{
    public KubernetesMonitorResource Resource { get; } = resource;
    public string ServerCertificateThumbprint { get; } = serverCertificateThumbprint;

    /// <summary>The monitor's new token; none when the existing one was kept.</summary>
    public string? AuthenticationToken { get; set; }
}
