/*
 * Builds a single string key for a Kubernetes resource by joining its name, namespace, group and
 * kind with pipes.
 */
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using Octopus.TinyTypes;

namespace Octopus.Observability.Models;

public class SqlResourceKey : CaseSensitiveStringTinyType
{
    public SqlResourceKey(string value) : base(value)
    {
    }

    /// <summary>
    /// Example: web, prod, apps and Deployment give "web|prod|apps|Deployment"; an empty group
    /// leaves two adjacent pipes.
    /// </summary>
    public static SqlResourceKey FromProperties(KubernetesResourceName name, KubernetesNamespace kubernetesNamespace, string group, string kind) =>
        new($"{name}|{kubernetesNamespace}|{group}|{kind}");

    public static SqlResourceKey FromResourceKey(ResourceKey resourceKey) =>
        FromProperties(resourceKey.Name, resourceKey.Namespace, resourceKey.Group, resourceKey.Kind);
}
