/*
 * Represents repository access with no credentials; it adds no data to its base class.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition
{
    public class AnonymousGitRepositoryAccessCredentialDto : GitRepositoryAccessCredentialDto
    {
        public AnonymousGitRepositoryAccessCredentialDto()
        {
        }
    }
}
