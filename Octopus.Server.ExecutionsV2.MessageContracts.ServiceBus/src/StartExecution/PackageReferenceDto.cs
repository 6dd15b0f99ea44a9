/*
 * References a package used by an action. It holds a primary-package flag, a name, a package id,
 * an acquisition location, a step package inputs reference id and the feed given as a
 * FeedIdOrName. All values are set once in the constructor.
 */
using Octopus.Server.MessageContracts.Features.Feeds;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;

public class PackageReferenceDto
{
    /// <summary>
    /// The name and packageId parameters are adjacent strings, so a caller that swaps them still
    /// compiles and silently stores each in the other's property.
    /// </summary>
    public PackageReferenceDto(
        bool isPrimaryPackage,
        string name,
        string packageId,
        string acquisitionLocation,
        string stepPackageInputsReferenceId,
        FeedIdOrName feedIdOrName)
    {
        IsPrimaryPackage = isPrimaryPackage;
        PackageId = packageId;
        AcquisitionLocation = acquisitionLocation;
        Name = name;
        StepPackageInputsReferenceId = stepPackageInputsReferenceId;
        FeedIdOrName = feedIdOrName;
    }

    public bool IsPrimaryPackage { get; private set; }
    public string PackageId { get; private set; }
    public string AcquisitionLocation { get; private set; }
    public string Name { get; private set; }
    public string StepPackageInputsReferenceId { get; private set; }
    public FeedIdOrName FeedIdOrName { get; private set; }
}
