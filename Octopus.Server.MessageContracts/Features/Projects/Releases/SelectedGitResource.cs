using Octopus.Server.MessageContracts.Features.Projects.Runbooks.RunbookSnapshots;

namespace Octopus.Server.MessageContracts.Features.Projects.Releases;

/// <summary>The Git ref chosen for a Git resource of a step.</summary>
public record SelectedGitResource(string ActionName, GitReferenceResource GitReferenceResource)
{
    public string? GitResourceReferenceName { get; init; }
}
