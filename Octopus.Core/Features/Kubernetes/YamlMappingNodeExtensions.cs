using System;
using YamlDotNet.RepresentationModel;

namespace Octopus.Core.Features.Kubernetes;

/// <summary>Reads the children of a manifest's YAML mapping by key.</summary>
public static class YamlMappingNodeExtensions
{
    /// <summary>Throws <see cref="FormatException"/> when the key is absent or holds another kind of node.</summary>
    public static T GetChildNode<T>(this YamlMappingNode node, string key) where T : YamlNode
        => node.GetChildNodeIfExists<T>(key) ?? throw new FormatException($"The manifest has no {key}.");

    public static T? GetChildNodeIfExists<T>(this YamlMappingNode node, string key) where T : YamlNode
        => node.Children.TryGetValue(new YamlScalarNode(key), out var child) ? child as T : null;

    public static string GetChildScalarValue(this YamlMappingNode node, string key)
        => node.GetChildNode<YamlScalarNode>(key).Value ?? throw new FormatException($"The manifest's {key} is empty.");
}
