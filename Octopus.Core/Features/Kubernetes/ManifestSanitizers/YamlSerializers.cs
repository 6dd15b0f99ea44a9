/*
 * Writes a YAML node as one document without anchors and drops the "..." end-of-document marker
 * that saving leaves at the end.
 */
using System.IO;
using YamlDotNet.RepresentationModel;

namespace Octopus.Core.Features.Kubernetes.ManifestSanitizers;

public static class YamlSerializers
{
    /// <summary>Writes the manifests that live status keeps: one YAML document, no anchors.</summary>
    public static ObservabilityYamlSerializer ObservabilityYamlSerializer() => new();
}

public class ObservabilityYamlSerializer
{
    public string Serialize(YamlNode node)
    {
        using var writer = new StringWriter();
        new YamlStream(new YamlDocument(node)).Save(writer, assignAnchors: false);
        var text = writer.ToString();
        // The marker is cut whether followed by "\n" or the platform newline: "a: 1\n...\n"
        // becomes "a: 1\n", and with "\r\n" five characters are removed.
        return text.EndsWith("...\n") ? text[..^4] : text.EndsWith("..." + System.Environment.NewLine) ? text[..^(3 + System.Environment.NewLine.Length)] : text;
    }
}
