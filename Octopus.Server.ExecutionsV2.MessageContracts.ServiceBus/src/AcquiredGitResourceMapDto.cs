/*
 * Fixes the artifact type to ArtifactTypeDto.GitResource: the constructor takes every other map
 * and forwards it unchanged to AcquiredArtifactMapDto, so a Git resource map cannot carry another
 * type.
 */
using System.Collections.Generic;
using Octopus.Variables;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

public class AcquiredGitResourceMapDto : AcquiredArtifactMapDto
{
  /// <summary>
  /// No argument is checked here; nulls pass straight through to the base constructor.
  /// </summary>
  public AcquiredGitResourceMapDto(
    Dictionary<string, StagedPackageDto> stagedPackages,
    Dictionary<string, HashSet<StagedPackageDto>> stagedPackagesByMachine,
    Dictionary<string, StoredPackageDto> serverPackages,
    Dictionary<string, StagedPackageDto> forgottenPackages,
    ICollection<VariableDeclaration> variables,
    Dictionary<string, ICollection<PackageAcquisitionInformationDto>> packageAcquisitionInformation)
    : base(ArtifactTypeDto.GitResource, stagedPackages, stagedPackagesByMachine, serverPackages, forgottenPackages, variables, packageAcquisitionInformation)
  {
  }
}
