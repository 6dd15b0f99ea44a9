namespace Octopus.Core.Resources;

/// <summary>The export model of a <see cref="NamedReferenceItem"/>.</summary>
public class NamedReferenceItemExport
{
    public string Id { get; set; } = "";
    public string? DisplayName { get; set; }
    public bool DisplayIdAndName { get; set; }
}
