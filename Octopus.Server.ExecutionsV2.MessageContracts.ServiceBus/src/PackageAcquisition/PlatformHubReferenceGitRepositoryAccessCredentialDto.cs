/*
 * Git repository access credential variant that holds only a credential id string, with no
 * username or password.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition;

public class PlatformHubReferenceGitRepositoryAccessCredentialDto : GitRepositoryAccessCredentialDto
{
    public PlatformHubReferenceGitRepositoryAccessCredentialDto(string gitCredentialId)
    {
        GitCredentialId = gitCredentialId;
    }

    public string GitCredentialId { get; }
}
