using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Json.Patch;
using Octopus.Core.Features.Kubernetes.ManifestSanitizers;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;

namespace Octopus.Core.Features.Kubernetes.Patching;

/// <summary>
/// The JSON patch (RFC 6902) that a monitor reports with a resource out of sync turns the resource's live manifest
/// back into the desired one.
/// </summary>
public static class PatchApplicator
{
    /// <summary>
    /// The live manifest and the desired one its patch gives, both written the same way so that their diff shows
    /// only what the patch changes. Throws when the manifest or the patch cannot be read, or the patch does not apply.
    /// </summary>
    public static (ManifestWithSensitiveValues Live, ManifestWithSensitiveValues Desired) ApplyReverseJsonPatch(ManifestWithSensitiveValues liveManifest, JsonPatchWithSensitiveValues jsonPatch)
    {
        var stream = new YamlStream();
        stream.Load(new StringReader(liveManifest.Value));
        var live = ToJson(stream.Documents.Single().RootNode);
        var patch = JsonSerializer.Deserialize<JsonPatch>(jsonPatch.Value) ?? throw new FormatException("The JSON patch is empty.");
        var serializer = YamlSerializers.ObservabilityYamlSerializer();
        var liveYaml = serializer.Serialize(ToYaml(live));
        var result = patch.Apply(live);
        if (!result.IsSuccess)
            throw new InvalidOperationException($"The JSON patch does not apply to the live manifest: {result.Error}");
        return (new ManifestWithSensitiveValues(liveYaml), new ManifestWithSensitiveValues(serializer.Serialize(ToYaml(result.Result))));
    }

    internal static JsonNode? ToJson(YamlNode node) => node switch
    {
        YamlMappingNode mapping => new JsonObject(mapping.Children.Select(c => KeyValuePair.Create(((YamlScalarNode)c.Key).Value ?? "", ToJson(c.Value)))),
        YamlSequenceNode sequence => new JsonArray(sequence.Children.Select(ToJson).ToArray()),
        YamlScalarNode { Style: ScalarStyle.Plain } scalar => PlainScalar(scalar.Value),
        YamlScalarNode scalar => JsonValue.Create(scalar.Value),
        _ => null
    };

    /// <summary>An unquoted YAML scalar is a null, a boolean or a number when it reads as one.</summary>
    static JsonNode? PlainScalar(string? value)
    {
        if (value is null or "" or "~" or "null")
            return null;
        if (value is "true" or "false")
            return JsonValue.Create(value == "true");
        if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var integer))
            return JsonValue.Create(integer);
        if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
            return JsonValue.Create(number);
        return JsonValue.Create(value);
    }

    internal static YamlNode ToYaml(JsonNode? node) => node switch
    {
        JsonObject obj => new YamlMappingNode(obj.Select(p => new KeyValuePair<YamlNode, YamlNode>(new YamlScalarNode(p.Key), ToYaml(p.Value)))),
        JsonArray array => new YamlSequenceNode(array.Select(ToYaml)),
        null => new YamlScalarNode("null"),
        JsonValue value when value.GetValueKind() == JsonValueKind.String => StringScalar(value.GetValue<string>()),
        _ => new YamlScalarNode(node.ToJsonString())
    };

    /// <summary>A string that would read back as something else is quoted.</summary>
    static YamlScalarNode StringScalar(string value)
        => PlainScalar(value) is JsonValue plain && plain.GetValueKind() == JsonValueKind.String && !value.Contains(": ") && !value.StartsWith('-')
            ? new YamlScalarNode(value)
            : new YamlScalarNode(value) { Style = ScalarStyle.DoubleQuoted };
}
