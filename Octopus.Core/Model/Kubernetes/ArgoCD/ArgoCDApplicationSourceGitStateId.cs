/*
 * Wraps a string as the typed id of an ArgoCDApplicationSourceGitState.
 */
using Octopus.Server.MessageContracts;
using Octopus.TinyTypes;

namespace Octopus.Core.Model.Kubernetes.ArgoCD;

public class ArgoCDApplicationSourceGitStateId : CaseInsensitiveStringTinyType, IIdTinyType
{
    public ArgoCDApplicationSourceGitStateId(string value) : base(value)
    {
    }
}
