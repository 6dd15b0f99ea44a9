/*
 * Git credential variant holding a username and a password. The password is typed as
 * SensitiveString from Octopus.Data.Model rather than as a plain string.
 */
using Octopus.Data.Model;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition;

public class UsernamePasswordGitRepositoryAccessCredentialDto : GitRepositoryAccessCredentialDto
{
    public UsernamePasswordGitRepositoryAccessCredentialDto(string username, SensitiveString password)
    {
        Username = username;
        Password = password;
    }

    public string Username { get; }
    public SensitiveString Password { get; }
}
