using Octopus.Data.Model;

namespace Octopus.Core.Persistence.Git;

/// <summary>Access with a username and password (or token) kept on the project.</summary>
public class UsernamePasswordGitRepositoryAccessCredential(string username, SensitiveString password) : GitRepositoryAccessCredential
{
    public string Username { get; } = username;
    public SensitiveString Password { get; } = password;
    public override GitRepositoryAccessCredentialType Type => GitRepositoryAccessCredentialType.UsernamePassword;
}
