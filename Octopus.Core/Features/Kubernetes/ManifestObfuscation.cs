using System;
using System.IO;
using System.Linq;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;

namespace Octopus.Core.Features.Kubernetes;

/// <summary>Masks the sensitive values of a deployment wherever they stand in a manifest.</summary>
public static class ManifestObfuscation
{
    public const string Mask = "********";

    /// <summary>Throws <see cref="ManifestParserException"/> when the manifest is not YAML.</summary>
    public static string Obfuscate(ManifestWithSensitiveValues manifest, SensitiveStringArray sensitiveValues)
    {
        try
        {
            new YamlStream().Load(new StringReader(manifest.Value));
        }
        catch (YamlException e)
        {
            throw new ManifestParserException("The manifest is not valid YAML.", e);
        }

        // Longest first, so a value that holds a shorter one is masked whole.
        return sensitiveValues.Value.Where(v => !string.IsNullOrEmpty(v)).OrderByDescending(v => v.Length)
            .Aggregate(manifest.Value, (text, value) => text.Replace(value, Mask, StringComparison.Ordinal));
    }
}
