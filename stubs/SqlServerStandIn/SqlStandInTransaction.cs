// Stand-in for SQL Server: a transaction on the stand-in database; commit and rollback change nothing.
using System.Data;

namespace SqlServerStandIn;

public class SqlStandInTransaction(IDbConnection connection, IsolationLevel isolationLevel) : IDbTransaction
{
    public IDbConnection Connection { get; } = connection;
    public IsolationLevel IsolationLevel { get; } = isolationLevel;
    public void Commit() { }
    public void Rollback() { }
    public void Dispose() { }
}
