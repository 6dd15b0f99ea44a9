using YamlDotNet.RepresentationModel;

namespace Octopus.Core.Features.Kubernetes.ManifestSanitizers;

/// <summary>
/// Drops from a manifest what the cluster sets on a resource rather than what was applied: its status,
/// and the bookkeeping fields of its metadata.
/// </summary>
public class ManifestNormalizer
{
    // The creation time stays: the live resource's summary shows it.
    static readonly string[] ClusterSetMetadata = ["managedFields", "resourceVersion", "uid", "generation", "selfLink"];
    const string LastAppliedConfiguration = "kubectl.kubernetes.io/last-applied-configuration";

    public void Normalize(KubernetesResourceDetails resourceDetails, YamlMappingNode manifest)
    {
        manifest.Children.Remove(new YamlScalarNode("status"));
        if (!manifest.Children.TryGetValue(new YamlScalarNode("metadata"), out var node) || node is not YamlMappingNode metadata)
            return;
        foreach (var field in ClusterSetMetadata)
            metadata.Children.Remove(new YamlScalarNode(field));
        if (metadata.Children.TryGetValue(new YamlScalarNode("annotations"), out var annotations) && annotations is YamlMappingNode annotationMap)
        {
            annotationMap.Children.Remove(new YamlScalarNode(LastAppliedConfiguration));
            if (annotationMap.Children.Count == 0)
                metadata.Children.Remove(new YamlScalarNode("annotations"));
        }
    }
}
