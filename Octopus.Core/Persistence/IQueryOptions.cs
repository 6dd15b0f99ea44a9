using Octopus.Core.Spaces;

namespace Octopus.Core.Persistence;

/// <summary>The options that document store queries run with: the space partition they see.</summary>
public interface IQueryOptions
{
    SpacePartitionsDefinition SpacePartitions { get; }
}
