/*
 * Gives Kubernetes namespace names their own type, so they cannot be passed where another string
 * type is expected.
 */
using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

/// <summary>A Kubernetes namespace.</summary>
public class KubernetesNamespace : CaseSensitiveStringTinyType
{
    /// <summary>
    /// Hands the string to the base unchanged; no format check is made here.
    /// </summary>
    public KubernetesNamespace(string value) : base(value)
    {
    }
}
