namespace Octopus.Core.Features.Kubernetes.ManifestSanitizers;

/// <summary>What names a Kubernetes resource: its name, namespace (none for cluster-wide kinds) and group, version and kind.</summary>
public record KubernetesResourceDetails(string Name, string? Namespace, string Group, string Version, string Kind);
