namespace Octopus.Core.Model.Events;

/// <summary>What an audited change did to the document it names: its state before and after.</summary>
public class ChangeDetails
{
    public string? DocumentContext { get; set; }
    public string? Differences { get; set; }
}
