namespace Octopus.Core.Persistence.Git;

/// <summary>How a version-controlled project signs in to its Git repository.</summary>
public abstract class GitRepositoryAccessCredential
{
    public abstract GitRepositoryAccessCredentialType Type { get; }
}
