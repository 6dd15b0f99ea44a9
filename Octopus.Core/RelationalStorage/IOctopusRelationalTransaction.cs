using System;
using Octopus.Core.Persistence.Database;
using Octopus.Core.Spaces;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.RelationalStorage;

/// <summary>A transaction on the server's documents, narrowed to a space's partition to read and write them; its EF Core context beside.</summary>
public interface IOctopusRelationalTransaction : IDisposable
{
    OctopusDbContext DbContext { get; }
    IWriteQueryExecutor ForSpaceContext(SpacePartitionsDefinition spacePartitions);
    /// <summary>The documents of the space and those of the system (which belong to no space).</summary>
    IOctopusQueryExecutor ForSpecificSpaceAndSystem(SpaceId spaceId);
}
