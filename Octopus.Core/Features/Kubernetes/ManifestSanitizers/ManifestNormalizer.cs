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

    public void Normalize(KubernetesResourceDetails resourceDetails, YamlMappingNode manifest)
    {
        if (manifest.GetChildNodeIfExists<YamlMappingNode>("metadata") is not { } metadata)
            return;
        foreach (var field in ClusterSetMetadata)
            metadata.Children.Remove(new YamlScalarNode(field));
        if (metadata.GetChildNodeIfExists<YamlMappingNode>("annotations") is { } annotationMap)
        {
            annotationMap.Children.Remove(new YamlScalarNode(ManifestObfuscation.LastAppliedConfigurationAnnotation));
            if (annotationMap.Children.Count == 0)
                metadata.Children.Remove(new YamlScalarNode("annotations"));
        }
    }
}
