/*
 * Describes how a machine's package cache is trimmed: a required strategy plus optional
 * quantity-and-unit pairs, one for packages and one for versions.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition
{
    public class MachinePackageCacheRetentionPolicyDto
    {
        public MachinePackageCacheRetentionPolicyDto(MachinePackageCacheRetentionStrategy strategy,
            int? quantityOfPackagesToKeep,
            MachinePackageCacheRetentionUnit? packageUnit,
            int? quantityOfVersionsToKeep,
            MachinePackageCacheRetentionUnit? versionUnit)
        {
            Strategy = strategy;
            QuantityOfPackagesToKeep = quantityOfPackagesToKeep;
            PackageUnit = packageUnit;
            QuantityOfVersionsToKeep = quantityOfVersionsToKeep;
            VersionUnit = versionUnit;
        }
        
        public MachinePackageCacheRetentionStrategy Strategy { get; }
        public int? QuantityOfPackagesToKeep { get; }
        public MachinePackageCacheRetentionUnit? PackageUnit { get; }
        public int? QuantityOfVersionsToKeep { get; }
        public MachinePackageCacheRetentionUnit? VersionUnit { get; }
    }
}
