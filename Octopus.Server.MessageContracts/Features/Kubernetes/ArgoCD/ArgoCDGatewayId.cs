using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;

/// <summary>The id of an Argo CD gateway.</summary>
public class ArgoCDGatewayId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public ArgoCDGatewayId(string value) : base(value)
    {
    }
}
