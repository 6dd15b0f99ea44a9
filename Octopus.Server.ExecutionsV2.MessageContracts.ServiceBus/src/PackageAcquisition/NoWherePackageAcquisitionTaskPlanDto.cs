/*
 * Acquisition plan with no destination machine: it adds nothing to AcquisitionTaskPlanDto and
 * passes all three arguments straight to the base constructor.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition
{
    public class NoWherePackageAcquisitionTaskPlanDto : AcquisitionTaskPlanDto
    {
        public NoWherePackageAcquisitionTaskPlanDto(DependencyIdentityDto dependencyIdentity,
            ActionPackageReferenceNameDto[] actionPackagesReferences,
            bool forceDependencyDownload)
            : base(dependencyIdentity,
                actionPackagesReferences,
                forceDependencyDownload)
        {
        }
    }
}
