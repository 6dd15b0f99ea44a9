/*
 * Credential variant with the same single id field as the platform hub variant, but a distinct
 * type.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition;

public class ReferenceGitRepositoryAccessCredentialDto : GitRepositoryAccessCredentialDto
{
    public ReferenceGitRepositoryAccessCredentialDto(string gitCredentialId)
    {
        GitCredentialId = gitCredentialId;
    }

    public string GitCredentialId { get; }
}
