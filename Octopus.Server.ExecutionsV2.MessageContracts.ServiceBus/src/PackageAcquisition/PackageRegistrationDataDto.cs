/*
 * Links a staged package to a machine id string; both values are stored as given, so nulls are not
 * rejected.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition;

public class PackageRegistrationDataDto
{
    public PackageRegistrationDataDto(StagedPackageDto stagedPackage, string machineId)
    {
        StagedPackage = stagedPackage;
        MachineId = machineId;
    }

    public StagedPackageDto StagedPackage { get; }
    public string MachineId { get; }
}
