using System;
using System.IO;
using System.Linq;
using Octopus.Server.MessageContracts;
using Octopus.Shared.Diagnostics;
using Octopus.Shared.Security.Masking;
using Serilog;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;

namespace Octopus.Core.Features.Kubernetes;

/// <summary>Masks the sensitive values of a deployment wherever they stand in a manifest.</summary>
public static class ManifestObfuscation
{
    public const string Mask = SensitiveValueMasker.Mask;
    internal const string LastAppliedConfigurationAnnotation = "kubectl.kubernetes.io/last-applied-configuration";

    /// <summary>Throws <see cref="ManifestParserException"/> when the manifest is not YAML.</summary>
    public static string Obfuscate(this ManifestWithSensitiveValues manifest, SensitiveStringArray sensitiveValues)
        => Obfuscate(manifest, sensitiveValues, null, null);

    /// <summary>Each sensitive value is replaced by what the masker gives for it (the fixed mask without one).</summary>
    public static string Obfuscate(this ManifestWithSensitiveValues manifest, SensitiveStringArray sensitiveValues, ILogger? logger, CustomStringMasker? masker)
    {
        try
        {
            new YamlStream().Load(new StringReader(manifest.Value));
        }
        catch (YamlException e)
        {
            throw new ManifestParserException("The manifest is not valid YAML.", e);
        }

        return new SensitiveValueMasker(_ => { }, sensitiveValues.Value, masker).Sanitize(manifest.Value);
    }

    /// <summary>
    /// The last-applied-configuration annotation holds the whole manifest as it was applied, secrets included: its
    /// value is masked.
    /// </summary>
    public static void RedactLastApplied(YamlMappingNode root)
    {
        var annotations = root.GetChildNodeIfExists<YamlMappingNode>("metadata")?.GetChildNodeIfExists<YamlMappingNode>("annotations");
        var key = new YamlScalarNode(LastAppliedConfigurationAnnotation);
        if (annotations != null && annotations.Children.ContainsKey(key))
            annotations.Children[key] = new YamlScalarNode(Mask);
    }
}
