namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public static class ChildMonitoredResourceResourceExtensionMethods
{
    /// <summary>What names the reported child resource in its cluster.</summary>
    public static ResourceKey ResourceKey(this ChildMonitoredResourceResource resource)
        => new(resource.Name, resource.KubernetesNamespace, resource.GroupVersionKind.Group, resource.GroupVersionKind.Kind);
}
