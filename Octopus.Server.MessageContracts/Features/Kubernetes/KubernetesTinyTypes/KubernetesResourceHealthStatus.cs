using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

/// <summary>The health of a Kubernetes resource, as the live status shows it.</summary>
public class KubernetesResourceHealthStatus : CaseInsensitiveStringTinyType
{
    public KubernetesResourceHealthStatus(string value) : base(value)
    {
    }
}
