/*
 * Package identity made of the base's id and version, plus a feed id held only by this subclass.
 */
using Octopus.Versioning;
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition;

public class PackageIdentityDto : DependencyIdentityDto
{
    public PackageIdentityDto(string id, IVersion version, string feedId) : base(id, version)
    {
        FeedId = feedId;
    }
    
    public string FeedId { get; }
}
