/*
 * Records which stored package corresponds to a given git resource identity.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition
{
    public class GitResourceMementoItemDto
    {
        public GitResourceMementoItemDto(GitResourceIdentityDto gitResourceIdentity,
            StoredPackageDto storedPackage)
        {
            GitResourceIdentity = gitResourceIdentity;
            StoredPackage = storedPackage;
        }
        
        /// <summary>
        /// The private setters allow assignment only inside this class, and here that happens only
        /// in the constructor.
        /// </summary>
        public GitResourceIdentityDto GitResourceIdentity { get; private set; }
        public StoredPackageDto StoredPackage { get; private set; }
    }
}
