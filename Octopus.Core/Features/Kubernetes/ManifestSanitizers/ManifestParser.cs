using System;
using System.IO;
using System.Linq;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using YamlDotNet.RepresentationModel;

namespace Octopus.Core.Features.Kubernetes.ManifestSanitizers;

/// <summary>Reads a Kubernetes manifest (YAML or JSON): the resource it names and its YAML.</summary>
public static class ManifestParser
{
    /// <summary>A resource whose manifest names no namespace takes the one given (none when null).</summary>
    public static (KubernetesResourceDetails Details, YamlMappingNode Yaml) ParseManifest(ManifestWithSensitiveValues manifest, string? defaultNamespace = null)
    {
        var stream = new YamlStream();
        stream.Load(new StringReader(manifest.Value));
        if (stream.Documents.FirstOrDefault()?.RootNode is not YamlMappingNode root)
            throw new FormatException("The manifest holds no resource.");

        var apiVersion = Scalar(root, "apiVersion") ?? throw new FormatException("The manifest has no apiVersion.");
        var kind = Scalar(root, "kind") ?? throw new FormatException("The manifest has no kind.");
        var metadata = root.Children.TryGetValue(new YamlScalarNode("metadata"), out var m) ? m as YamlMappingNode : null;
        var name = (metadata != null ? Scalar(metadata, "name") : null) ?? throw new FormatException("The manifest has no metadata.name.");
        var @namespace = (metadata != null ? Scalar(metadata, "namespace") : null) ?? defaultNamespace;

        // "apps/v1" is group apps, version v1; "v1" is the core group (empty).
        var slash = apiVersion.IndexOf('/');
        var (group, version) = slash < 0 ? ("", apiVersion) : (apiVersion[..slash], apiVersion[(slash + 1)..]);
        return (new KubernetesResourceDetails(name, @namespace, group, version, kind), root);
    }

    static string? Scalar(YamlMappingNode node, string key)
        => node.Children.TryGetValue(new YamlScalarNode(key), out var value) && value is YamlScalarNode scalar && !string.IsNullOrEmpty(scalar.Value) ? scalar.Value : null;
}
