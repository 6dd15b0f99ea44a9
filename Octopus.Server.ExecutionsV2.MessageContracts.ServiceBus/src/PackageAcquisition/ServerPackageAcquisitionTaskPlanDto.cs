/*
 * Acquisition task plan type with no members of its own; the constructor passes identity, package
 * references and the force-download flag unchanged to the base.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition;

public class ServerPackageAcquisitionTaskPlanDto : AcquisitionTaskPlanDto
{
    public ServerPackageAcquisitionTaskPlanDto(DependencyIdentityDto dependencyIdentity, ActionPackageReferenceNameDto[] actionPackagesReferences, bool forceDependencyDownload) : base(dependencyIdentity, actionPackagesReferences, forceDependencyDownload)
    {
    }
}
