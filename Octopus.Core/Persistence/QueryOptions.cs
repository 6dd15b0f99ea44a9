using Octopus.Core.Spaces;

namespace Octopus.Core.Persistence;

public class QueryOptions : IQueryOptions
{
    QueryOptions(SpacePartitionsDefinition spacePartitions)
    {
        SpacePartitions = spacePartitions;
    }

    public SpacePartitionsDefinition SpacePartitions { get; }

    public static IQueryOptions ForSpaceContext(SpacePartitionsDefinition spacePartitions) => new QueryOptions(spacePartitions);
}
