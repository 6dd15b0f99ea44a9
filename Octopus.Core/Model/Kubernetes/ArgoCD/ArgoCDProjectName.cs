using Octopus.TinyTypes;

namespace Octopus.Core.Model.Kubernetes.ArgoCD;

/// <summary>The name of the Argo CD project (in Argo CD itself) that an application belongs to.</summary>
public class ArgoCDProjectName : CaseSensitiveStringTinyType
{
    public ArgoCDProjectName(string value) : base(value)
    {
    }
}
