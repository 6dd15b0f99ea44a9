using Octopus.Core.Persistence.Git;
using Octopus.Server.MessageContracts.Features.GitCredentials;

namespace Octopus.Core.Model.GitCredentials;

/// <summary>Access through a Git credential kept in the project's space.</summary>
public class ReferenceGitRepositoryAccessCredential(GitCredentialId gitCredentialId) : GitRepositoryAccessCredential
{
    public GitCredentialId GitCredentialId { get; } = gitCredentialId;
    public override GitRepositoryAccessCredentialType Type => GitRepositoryAccessCredentialType.Reference;
}
