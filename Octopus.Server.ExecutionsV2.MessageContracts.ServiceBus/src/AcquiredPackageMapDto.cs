/*
 * Fixes the artifact type to ArtifactTypeDto.Package and forwards the remaining maps unchanged to
 * AcquiredArtifactMapDto, so a package map cannot be built with a mismatched type.
 */
using System.Collections.Generic;
using Octopus.Variables;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

public class AcquiredPackageMapDto : AcquiredArtifactMapDto
{
  /// <summary>
  /// Arguments are neither validated nor copied before they reach the base constructor.
  /// </summary>
  public AcquiredPackageMapDto(
    Dictionary<string, StagedPackageDto> stagedPackages,
    Dictionary<string, HashSet<StagedPackageDto>> stagedPackagesByMachine,
    Dictionary<string, StoredPackageDto> serverPackages,
    Dictionary<string, StagedPackageDto> forgottenPackages,
    ICollection<VariableDeclaration> variables,
    Dictionary<string, ICollection<PackageAcquisitionInformationDto>> packageAcquisitionInformation)
    : base(ArtifactTypeDto.Package, stagedPackages, stagedPackagesByMachine, serverPackages, forgottenPackages, variables, packageAcquisitionInformation)
  {
  }
}
