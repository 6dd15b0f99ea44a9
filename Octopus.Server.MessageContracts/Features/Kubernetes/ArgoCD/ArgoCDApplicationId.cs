using Octopus.TinyTypes;

namespace Octopus.Server.MessageContracts.Features.Kubernetes.ArgoCD;

/// <summary>The id of an Argo CD application.</summary>
public class ArgoCDApplicationId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public ArgoCDApplicationId(string value) : base(value)
    {
    }
}
