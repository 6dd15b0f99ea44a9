using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Persistence.Slugs;

/// <summary>Where a slug must be unique: among the documents of one type in one space.</summary>
public class SlugScoping(System.Type documentType, SpaceId? spaceId)
{
    public System.Type DocumentType { get; } = documentType;
    public SpaceId? SpaceId { get; } = spaceId;

    public static SlugScoping ForSpace<TDocument>(SpaceId spaceId) => new(typeof(TDocument), spaceId);
}
