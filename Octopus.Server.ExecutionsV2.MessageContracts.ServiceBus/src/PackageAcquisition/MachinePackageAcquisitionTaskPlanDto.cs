/*
 * Plans the acquisition of a dependency onto one machine. On top of the common plan it adds the
 * target machine and its deployment targets, a connectivity policy, download-placement and
 * Calamari flags, delta compression and cache options, project context, and cache retention
 * settings. The first three constructor parameters go straight to AcquisitionTaskPlanDto; the rest
 * become get-only properties here.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition
{
    public class MachinePackageAcquisitionTaskPlanDto : AcquisitionTaskPlanDto
    {
        public MachinePackageAcquisitionTaskPlanDto(DependencyIdentityDto dependencyIdentity,
            ActionPackageReferenceNameDto[] actionPackagesReferences,
            bool forceDependencyDownload,
            MachineRequiringPackageDto requiredOnMachine,
            DeploymentConnectivityPolicyDto connectivityPolicy,
            bool downloadOnMachine,
            bool calamariOnDeploymentTarget,
            DeltaCompressionOptions deltaCompressionOptions,
            PackageCacheOptions packageCacheOptions,
            PackageAcquisitionContextDto context,
            int? packageRetentionPercentFreeDiskSpaceRequired,
            MachinePackageCacheRetentionPolicyDto machinePackageCacheRetentionPolicy
            )
            : base(dependencyIdentity,
                actionPackagesReferences,
                forceDependencyDownload)
        {
            RequiredOnMachine = requiredOnMachine;
            ConnectivityPolicy = connectivityPolicy;
            // DownloadOnMachine and CalamariOnDeploymentTarget are independent bools. The
            // constructor accepts any combination, so no pairing between them is enforced here.
            DownloadOnMachine = downloadOnMachine;
            CalamariOnDeploymentTarget = calamariOnDeploymentTarget;
            DeltaCompressionOptions = deltaCompressionOptions;
            PackageCacheOptions = packageCacheOptions;
            Context = context;
            PackageRetentionPercentFreeDiskSpaceRequired = packageRetentionPercentFreeDiskSpaceRequired;
            MachinePackageCacheRetentionPolicy = machinePackageCacheRetentionPolicy;
        }
        
        public MachineRequiringPackageDto RequiredOnMachine { get; }
        public DeploymentConnectivityPolicyDto ConnectivityPolicy { get; }
        public bool DownloadOnMachine { get; }
        public bool CalamariOnDeploymentTarget { get; }
        public DeltaCompressionOptions DeltaCompressionOptions { get; }
        public PackageCacheOptions PackageCacheOptions { get; }
        public PackageAcquisitionContextDto Context { get; }
        /// <summary>
        /// This is a nullable int with no range check, so null and values outside 0 to 100 are
        /// stored as given.
        /// </summary>
        public int? PackageRetentionPercentFreeDiskSpaceRequired { get; }
        /// <summary>
        /// Unlike the free-space percentage above, this policy is declared non-nullable.
        /// </summary>
        public MachinePackageCacheRetentionPolicyDto MachinePackageCacheRetentionPolicy { get; }
    }
}
