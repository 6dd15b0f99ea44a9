/*
 * Maps an optional application name and a storage partition to a connection string.
 */
namespace Octopus.Core.RelationalStorage;

public interface ISqlConnectionStringProvider
{
    string GetConnectionString(string? applicationName, StoragePartition partition);
}
