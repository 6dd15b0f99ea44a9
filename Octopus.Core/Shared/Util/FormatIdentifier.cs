using System;
using System.IO;
using System.Linq;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using YamlDotNet.Core;
using YamlDotNet.RepresentationModel;

namespace Octopus.Shared.Util;

/// <summary>
/// Tells a YAML template from a JSON one: YAML is text that is not a JSON object or array and
/// that reads as a YAML mapping or sequence.
/// </summary>
public class FormatIdentifier : IFormatIdentifier
{
    public bool IsYaml(string template)
    {
        if (string.IsNullOrWhiteSpace(template))
            return false;
        var trimmed = template.TrimStart();
        if (trimmed.StartsWith('{') || trimmed.StartsWith('['))
            return false;

        try
        {
            var stream = new YamlStream();
            stream.Load(new StringReader(template));
            return stream.Documents.Any() && stream.Documents.All(d => d.RootNode is YamlMappingNode or YamlSequenceNode);
        }
        catch (YamlException)
        {
            return false;
        }
    }
}
