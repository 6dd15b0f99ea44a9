using Octopus.Data.Model;

namespace Octopus.Core.Model.Extensions;

/// <summary>The settings of one extension, kept as JSON under the extension's name.</summary>
public class ExtensionConfiguration(string id, string name, string? json) : IId, INamed
{
    public string Id { get; private set; } = id;
    public string Name { get; private set; } = name;
    public string? JSON { get; private set; } = json;
}
