using Octopus.Core.Infrastructure.ResolutionTracking;

namespace Octopus.Core.RelationalStorage;

/// <summary>
/// Stand-in for the SQL Server connection strings (SQL Server is not here): it names the database of
/// EF Core's InMemory provider that holds a partition, one database a partition for each container.
/// </summary>
public class InMemorySqlConnectionStringProvider(ContainerProvenance containerProvenance) : ISqlConnectionStringProvider
{
    public string GetConnectionString(string? applicationName, StoragePartition partition)
        => $"{partition}-{containerProvenance.ContainerIdentifier}";
}
