using Octopus.Core.Model.Feeds;

namespace Octopus.Core.RelationalStorage.Converters;

/// <summary>Reads a stored Feed as the concrete type its FeedType names.</summary>
public class FeedConverter() : DiscriminatedTypeConverter<Feed>("FeedType");
