namespace Octopus.Server.MessageContracts.Features.Projects.Releases;

/// <summary>A Git repository that a step of the process refers to, with its default branch.</summary>
public class ReleaseTemplateGitResource
{
    public required string ActionName { get; init; }
    public string Name { get; init; } = string.Empty;
    public required string DefaultBranch { get; init; }
    public string? GitCredentialId { get; init; }
    public bool IsResolvable { get; init; }
}
