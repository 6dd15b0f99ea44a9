/*
 * Holds the package versions returned for a GetPackagesRequestV1.
 */
namespace Octopus.Server.MessageContracts.Features.Feeds;

public record GetPackagesResponseV1(PackageResource[] Packages);
