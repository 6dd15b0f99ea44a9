using System;
using System.Collections.Generic;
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
        var metadata = root.GetChildNodeIfExists<YamlMappingNode>("metadata");
        var name = (metadata != null ? Scalar(metadata, "name") : null) ?? throw new FormatException("The manifest has no metadata.name.");
        var @namespace = (metadata != null ? Scalar(metadata, "namespace") : null) ?? defaultNamespace;

        // "apps/v1" is group apps, version v1; "v1" is the core group (empty).
        var slash = apiVersion.IndexOf('/');
        var (group, version) = slash < 0 ? ("", apiVersion) : (apiVersion[..slash], apiVersion[(slash + 1)..]);
        return (new KubernetesResourceDetails(name, @namespace, group, version, kind), root);
    }

    /// <summary>A pod's manifest: the pod and its containers, each with the restart count its status reports (0 when none).</summary>
    public static (KubernetesResourceDetails Details, IReadOnlyList<PodContainer> Containers) ParsePodManifest(ManifestWithSensitiveValues manifest)
    {
        var (details, root) = ParseManifest(manifest);
        var restartCounts = root.GetChildNodeIfExists<YamlMappingNode>("status")?.GetChildNodeIfExists<YamlSequenceNode>("containerStatuses")?.Children.OfType<YamlMappingNode>()
            .Where(s => Scalar(s, "name") != null)
            .GroupBy(s => Scalar(s, "name")!)
            .ToDictionary(g => g.Key, g => int.TryParse(Scalar(g.First(), "restartCount"), out var count) ? count : 0) ?? new Dictionary<string, int>();
        var containers = root.GetChildNodeIfExists<YamlMappingNode>("spec")?.GetChildNodeIfExists<YamlSequenceNode>("containers")?.Children.OfType<YamlMappingNode>()
            .Select(c => Scalar(c, "name"))
            .Where(name => name != null)
            .Select(name => new PodContainer(name!, restartCounts.GetValueOrDefault(name!)))
            .ToList() ?? new List<PodContainer>();
        return (details, containers);
    }

    static string? Scalar(YamlMappingNode node, string key)
        => node.GetChildNodeIfExists<YamlScalarNode>(key)?.Value is { Length: > 0 } value ? value : null;
}

/// <summary>A container a pod's manifest names, with the number of times it restarted.</summary>
public record PodContainer(string Name, int RestartCount);
