// Stand-in for SQL Server: DbUp's journal, the SchemaVersions table, in the plain statements that the
// stand-in database keeps rows for.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DbUp.Engine;

namespace SqlServerStandIn;

public class SqlStandInJournal(SqlStandInDatabase database) : IJournal
{
    public string[] GetExecutedScripts()
    {
        using var connection = database.CreateConnection();
        using var command = connection.CreateCommand();
        command.CommandText = "select [ScriptName] from [dbo].[SchemaVersions]";
        using var reader = command.ExecuteReader();
        var names = new List<string>();
        while (reader.Read())
            names.Add(reader.GetString(0));
        return names.ToArray();
    }

    public void StoreExecutedScript(SqlScript script, Func<IDbCommand> dbCommandFactory)
    {
        using var command = dbCommandFactory();
        command.CommandText = "insert into [dbo].[SchemaVersions] (ScriptName, Applied) values (@scriptName, @applied)";
        AddParameter(command, "scriptName", script.Name);
        AddParameter(command, "applied", DateTime.UtcNow);
        command.ExecuteNonQuery();
    }

    public void EnsureTableExistsAndIsLatestVersion(Func<IDbCommand> dbCommandFactory)
    {
        // Whether the table exists is judged from the statements recorded so far, not by querying
        // the schema as DbUp's SQL Server journal does.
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
