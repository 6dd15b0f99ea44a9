using Octopus.Core.Persistence.Git;
using Octopus.Server.MessageContracts.Features.GitCredentials;

namespace Octopus.Core.Model.GitCredentials.PlatformHub;

/// <summary>Access through a Git credential kept in the platform hub.</summary>
public class PlatformHubReferenceGitRepositoryAccessCredential(GitCredentialId gitCredentialId) : GitRepositoryAccessCredential
{
    public GitCredentialId GitCredentialId { get; } = gitCredentialId;
    public override GitRepositoryAccessCredentialType Type => GitRepositoryAccessCredentialType.Reference;
}
