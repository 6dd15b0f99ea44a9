namespace Octopus.Core.RelationalStorage;

/// <summary>Reads and writes documents of any type straight in the database, within one transaction.</summary>
public interface IRawWriteQueryExecutor : IRawReadQueryExecutor
{
    void Insert<TDocument>(TDocument document) where TDocument : class;
    void Update<TDocument>(TDocument document) where TDocument : class;
    void Delete<TDocument>(TDocument document) where TDocument : class;
}
