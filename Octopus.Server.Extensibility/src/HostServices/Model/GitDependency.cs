using Octopus.Server.MessageContracts.Features.GitCredentials;

namespace Octopus.Server.Extensibility.HostServices.Model;

/// <summary>A Git repository that an action refers to; the primary dependency has no name.</summary>
public class GitDependency
{
    public string? Name { get; init; }
    public string? RepositoryUri { get; init; }
    public string? DefaultBranch { get; init; }
    public GitCredentialId? GitCredentialId { get; set; }
    public bool IsPrimaryDependency => string.IsNullOrEmpty(Name);
}
