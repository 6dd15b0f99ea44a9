// Stand-in for SQL Server: a database that records every statement sent to it, with its
// parameters. It keeps the rows of the plainest statements only (see SqlStandInTables): any other
// query finds no rows, so a scalar query answers no row (null), except COUNT, which answers 0 as it
// does on an empty table.
using System;
using System.Collections.Generic;
using System.Data;

namespace SqlServerStandIn;

public class SqlStandInDatabase
{
    readonly List<SqlStandInStatement> statements = new();
    readonly SqlStandInTables tables = new();

    public IReadOnlyList<SqlStandInStatement> Statements
    {
        get { lock (statements) return statements.ToArray(); }
    }

    public IDbConnection CreateConnection() => new SqlStandInConnection(this);

    internal void Record(IDbCommand command)
    {
        var parameters = new Dictionary<string, object?>();
        foreach (IDataParameter parameter in command.Parameters)
            parameters[parameter.ParameterName] = parameter.Value;

        lock (statements)
        {
            statements.Add(new SqlStandInStatement(command.CommandText, parameters));
            tables.Execute(command);
        }
    }

    internal IDataReader Read(IDbCommand command)
    {
        lock (statements)
            return tables.Query(command).CreateDataReader();
    }

    internal object? Scalar(IDbCommand command)
    {
        lock (statements)
        {
            var result = tables.Query(command);
            return result.Rows.Count == 0 || result.Rows[0][0] is DBNull ? null : result.Rows[0][0];
        }
    }
}
