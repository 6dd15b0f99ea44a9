using System;

namespace Octopus.Core.RelationalStorage;

/// <summary>
/// A transaction on the database: its writes are seen by its own reads, and kept only when it
/// commits. Raw SQL runs through its DbContext.
/// </summary>
public interface IRawRelationalTransaction : IRawWriteQueryExecutor, IDisposable
{
    RawDbContext DbContext { get; }
    void Commit();
}
