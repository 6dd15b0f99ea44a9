using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model;

/// <summary>The ids of what every installation has from the start.</summary>
public static class DefaultIdentifiers
{
    public static readonly SpaceId DefaultSpaceId = new("Spaces-1");
}
