/*
 * Package acquisition enums for delta compression, cache use, cache policy, and cache retention.
 * No member has an explicit value, so each member's number is its position: for example, FreeSpace
 * is 1 and Items is 0.
 */
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition;

public enum DeltaCompressionOptions
{
    Enabled,
    Disabled
}

public enum PackageCacheOptions
{
    SkipPackageCache,
    AttemptToRetrievePackageFromCache,
    
}

public enum PackageCachePolicyDto
{
    UseCache,
    BypassCache
}

public enum MachinePackageCacheRetentionStrategy
{
    Default,
    FreeSpace,
    Quantities
}
public enum MachinePackageCacheRetentionUnit
{
    /// <summary>
    /// The only retention unit defined, so every value of this enum is Items.
    /// </summary>
    Items
}
