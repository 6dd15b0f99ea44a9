using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Observability;

/// <summary>The id a Kubernetes monitor was installed with.</summary>
public class KubernetesMonitorInstallationId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public KubernetesMonitorInstallationId(string value) : base(value)
    {
    }
}
