namespace Octopus.Core.Resources;

/// <summary>A reference to an item kept outside the server (e.g. an external security group), with its name.</summary>
public class NamedReferenceItem(string id, string? displayName, bool displayIdAndName)
{
    public string Id { get; set; } = id;
    public string? DisplayName { get; set; } = displayName;
    public bool DisplayIdAndName { get; set; } = displayIdAndName;
}
