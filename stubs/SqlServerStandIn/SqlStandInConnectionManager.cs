// Stand-in for SQL Server: DbUp's connection manager for the stand-in database. Each script is
// sent whole.
using System.Collections.Generic;
using DbUp.Engine.Transactions;

namespace SqlServerStandIn;

public class SqlStandInConnectionManager(SqlStandInDatabase database) : DatabaseConnectionManager(_ => database.CreateConnection())
{
    public override IEnumerable<string> SplitScriptIntoCommands(string scriptContents) => [scriptContents];
}
