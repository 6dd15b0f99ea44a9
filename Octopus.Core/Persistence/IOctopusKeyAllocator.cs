namespace Octopus.Core.Persistence;

/// <summary>Hands out the next number of a table's ids.</summary>
public interface IOctopusKeyAllocator
{
    long NextId(string tableName);
}
