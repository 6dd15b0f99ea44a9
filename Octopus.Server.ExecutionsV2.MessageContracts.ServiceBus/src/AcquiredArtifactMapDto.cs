/*
 * Describes the artifacts acquired for an execution as a message payload: the artifact type,
 * staged packages by key, sets of staged packages per machine key, stored server packages,
 * forgotten packages, variables and acquisition information per key. The constructor only assigns,
 * so every dictionary and the variable collection are shared with the caller and stay mutable even
 * though the properties are getter-only.
 */
using System.Collections.Generic;
using Octopus.Variables;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

public class AcquiredArtifactMapDto
{
  public AcquiredArtifactMapDto(
    ArtifactTypeDto artifactType,
    Dictionary<string, StagedPackageDto> stagedPackages,
    Dictionary<string, HashSet<StagedPackageDto>> stagedPackagesByMachine,
    Dictionary<string, StoredPackageDto> serverPackages,
    Dictionary<string, StagedPackageDto> forgottenPackages,
    ICollection<VariableDeclaration> variables,
    Dictionary<string, ICollection<PackageAcquisitionInformationDto>> packageAcquisitionInformation)
  {
    ArtifactType = artifactType;
    StagedPackages = stagedPackages;
    StagedPackagesByMachine = stagedPackagesByMachine;
    ServerPackages = serverPackages;
    ForgottenPackages = forgottenPackages;
    Variables = variables;
    PackageAcquisitionInformation = packageAcquisitionInformation;
  }

  public ArtifactTypeDto ArtifactType { get; }

  public Dictionary<string, StagedPackageDto> StagedPackages { get; }
  /// <summary>
  /// Each value is a HashSet, so a package that compares equal to one already in a set is kept only
  /// once under that key.
  /// </summary>
  public Dictionary<string, HashSet<StagedPackageDto>> StagedPackagesByMachine { get; }

  public Dictionary<string, StoredPackageDto> ServerPackages { get; }

  public Dictionary<string, StagedPackageDto> ForgottenPackages { get; }

  public ICollection<VariableDeclaration> Variables { get; }

  public Dictionary<string, ICollection<PackageAcquisitionInformationDto>> PackageAcquisitionInformation { get; }
}
