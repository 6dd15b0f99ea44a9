/*
 * Holds what every acquisition plan has in common: the dependency to fetch, the action package
 * references that need it, and a flag that forces the download.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition
{
    /// <summary>
    /// The class is abstract with a protected constructor, so a plan can only be built through a
    /// subclass such as MachinePackageAcquisitionTaskPlanDto or
    /// NoWherePackageAcquisitionTaskPlanDto.
    /// </summary>
    public abstract class AcquisitionTaskPlanDto
    {
        protected AcquisitionTaskPlanDto(DependencyIdentityDto dependencyIdentity,
            ActionPackageReferenceNameDto[] actionPackagesReferences,
            bool forceDependencyDownload)
        {
            DependencyIdentity = dependencyIdentity;
            ActionPackagesReferences = actionPackagesReferences;
            ForceDependencyDownload = forceDependencyDownload;
        }
        
        public DependencyIdentityDto DependencyIdentity { get; }
        public ActionPackageReferenceNameDto[] ActionPackagesReferences { get; }
        public bool ForceDependencyDownload { get; }
    }
}
