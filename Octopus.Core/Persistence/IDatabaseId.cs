namespace Octopus.Core.Persistence;

/// <summary>The id of a document kept in the database.</summary>
public interface IDatabaseId : IPersistenceTypedId
{
}
