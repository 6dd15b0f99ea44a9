using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

/// <summary>A Kubernetes manifest as applied, sensitive values included.</summary>
public class ManifestWithSensitiveValues : CaseSensitiveStringTinyType
{
    public ManifestWithSensitiveValues(string value) : base(value)
    {
    }
}
