namespace Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookSnapshots;

/// <summary>The Git ref a snapshot was taken from, and the commit it resolved to.</summary>
public class GitReferenceResource
{
    public required string GitRef { get; init; }
    public string? GitCommit { get; init; }
}
