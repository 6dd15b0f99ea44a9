using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model;

/// <summary>The partition of the documents that belong to no space.</summary>
public static class SystemPartition
{
    public static readonly SpaceId Key = new("system");
}
