using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

/// <summary>The name of a Kubernetes resource.</summary>
public class KubernetesResourceName : CaseSensitiveStringTinyType
{
    public KubernetesResourceName(string value) : base(value)
    {
    }
}
