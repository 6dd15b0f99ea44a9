// Stand-in for SQL Server: a connection to the stand-in database. Transactions are accepted and
// change nothing, since the database keeps no rows.
using System.Data;

namespace SqlServerStandIn;

public class SqlStandInConnection(SqlStandInDatabase database) : IDbConnection
{
    public string ConnectionString { get; set; } = "";
    public int ConnectionTimeout => 0;
    public string Database => "Octopus";
    public ConnectionState State { get; private set; } = ConnectionState.Closed;

    public IDbTransaction BeginTransaction() => new SqlStandInTransaction(this, IsolationLevel.ReadCommitted);
    public IDbTransaction BeginTransaction(IsolationLevel il) => new SqlStandInTransaction(this, il);
    public void ChangeDatabase(string databaseName) { }
    public void Close() => State = ConnectionState.Closed;
    public IDbCommand CreateCommand() => new SqlStandInCommand(database) { Connection = this };
    public void Open() => State = ConnectionState.Open;
    public void Dispose() => Close();
}
