/*
 * Empty abstract base from which the git credential kinds derive.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition
{
    public abstract class GitRepositoryAccessCredentialDto
    {
        protected GitRepositoryAccessCredentialDto()
        {
        }
    }
}
