using YamlDotNet.RepresentationModel;

namespace Octopus.Core.Features.Kubernetes.ManifestSanitizers;

/// <summary>
/// Drops from a manifest the bookkeeping fields the cluster sets in its metadata. Its status stays: a live
/// resource's state (a pod's restart counts among it) is read from it.
/// </summary>
public class ManifestNormalizer
{
    // The creation time stays: the live resource's summary shows it.
    static readonly string[] ClusterSetMetadata = ["managedFields", "resourceVersion", "uid", "generation", "selfLink"];
    const string LastAppliedConfiguration = "kubectl.kubernetes.io/last-applied-configuration";

    public void Normalize(KubernetesResourceDetails resourceDetails, YamlMappingNode manifest)
    {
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
