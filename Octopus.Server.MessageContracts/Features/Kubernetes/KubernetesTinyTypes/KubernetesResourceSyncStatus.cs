using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

/// <summary>Whether a Kubernetes resource matches what was deployed, as the live status shows it.</summary>
public class KubernetesResourceSyncStatus : CaseInsensitiveStringTinyType
{
    public KubernetesResourceSyncStatus(string value) : base(value)
    {
    }
}
