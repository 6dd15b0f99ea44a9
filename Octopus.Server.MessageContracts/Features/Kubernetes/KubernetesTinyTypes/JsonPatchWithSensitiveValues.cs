using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

/// <summary>A JSON patch between manifests, sensitive values included.</summary>
public class JsonPatchWithSensitiveValues : CaseSensitiveStringTinyType
{
    public JsonPatchWithSensitiveValues(string value) : base(value)
    {
    }
}
