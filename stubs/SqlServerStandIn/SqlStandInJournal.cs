// Stand-in for SQL Server: DbUp's journal kept in the stand-in database's SchemaVersions table.
// The statements are sent as SQL Server's would be; the names are kept by the stand-in, since it
// holds no rows to read them back from.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DbUp.Engine;

namespace SqlServerStandIn;

public class SqlStandInJournal(SqlStandInDatabase database) : IJournal
{
    public string[] GetExecutedScripts() => database.SchemaVersions.ToArray();

    public void StoreExecutedScript(SqlScript script, Func<IDbCommand> dbCommandFactory)
    {
        using var command = dbCommandFactory();
        command.CommandText = "insert into [dbo].[SchemaVersions] (ScriptName, Applied) values (@scriptName, @applied)";
        AddParameter(command, "scriptName", script.Name);
        AddParameter(command, "applied", DateTime.UtcNow);
        command.ExecuteNonQuery();
        database.AddSchemaVersion(script.Name);
    }

    public void EnsureTableExistsAndIsLatestVersion(Func<IDbCommand> dbCommandFactory)
    {
        if (database.Statements.Any(s => s.CommandText.StartsWith("create table [dbo].[SchemaVersions]")))
            return;
        using var command = dbCommandFactory();
        command.CommandText = "create table [dbo].[SchemaVersions] ([Id] int identity(1,1) not null constraint [PK_SchemaVersions_Id] primary key, [ScriptName] nvarchar(255) not null, [Applied] datetime not null)";
        command.ExecuteNonQuery();
    }

    static void AddParameter(IDbCommand command, string name, object value)
    {
        var parameter = command.CreateParameter();
        parameter.ParameterName = name;
        parameter.Value = value;
        command.Parameters.Add(parameter);
    }
}
