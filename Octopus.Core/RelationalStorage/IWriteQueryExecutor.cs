namespace Octopus.Core.RelationalStorage;

/// <summary>Reads and writes documents of any type within one unit of work.</summary>
public interface IWriteQueryExecutor : IReadQueryExecutor
{
    void Insert<TDocument>(TDocument document) where TDocument : class;
    void Update<TDocument>(TDocument document) where TDocument : class;
    void Delete<TDocument>(TDocument document) where TDocument : class;
}
