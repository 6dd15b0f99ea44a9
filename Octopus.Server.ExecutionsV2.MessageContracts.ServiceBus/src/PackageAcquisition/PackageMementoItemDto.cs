/*
 * Pairs a package identity with a stored package value; the constructor sets both once and they
 * have no setters.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition;

public class PackageMementoItemDto
{
    public PackageMementoItemDto(PackageIdentityDto packageIdentity, StoredPackageDto storedPackage)
    {
        PackageIdentity = packageIdentity;
        StoredPackage = storedPackage;
    }

    public PackageIdentityDto PackageIdentity { get; }
    public StoredPackageDto StoredPackage { get; }
}
