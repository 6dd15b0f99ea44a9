using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

/// <summary>The health of a Kubernetes resource, as the live status shows it.</summary>
public class KubernetesResourceHealthStatus : CaseInsensitiveStringTinyType
{
    /// <summary>A resource not reported for longer than the stale threshold.</summary>
    public static readonly KubernetesResourceHealthStatus Stale = new("Stale");

    public KubernetesResourceHealthStatus(string value) : base(value)
    {
    }
}
