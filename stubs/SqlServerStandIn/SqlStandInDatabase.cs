// Stand-in for SQL Server: an empty database that records every statement sent to it. It holds no
// rows: readers are empty, and a scalar query answers no row (null), except COUNT, which answers 0
// as it does on an empty table. The names of the upgrade scripts run are kept for DbUp's journal.
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

public class SqlStandInDatabase
{
    static readonly Regex CountQuery = new(@"^\s*select\s+count(_big)?\s*\(", RegexOptions.IgnoreCase);

    readonly List<SqlStandInStatement> statements = new();
    readonly List<string> schemaVersions = new();

    public IReadOnlyList<SqlStandInStatement> Statements
    {
        get { lock (statements) return statements.ToArray(); }
    }

    public IReadOnlyList<string> SchemaVersions
    {
        get { lock (schemaVersions) return schemaVersions.ToArray(); }
    }

    public IDbConnection CreateConnection() => new SqlStandInConnection(this);

    internal void Record(IDbCommand command)
    {
        var parameters = new Dictionary<string, object?>();
        foreach (IDataParameter parameter in command.Parameters)
            parameters[parameter.ParameterName] = parameter.Value;

        lock (statements)
            statements.Add(new SqlStandInStatement(command.CommandText, parameters));
    }

    internal object? Scalar(IDbCommand command)
    {
        var count = CountQuery.Match(command.CommandText);
        if (!count.Success)
            return null;
        return count.Groups[1].Success ? 0L : 0;
    }

    internal void AddSchemaVersion(string scriptName)
    {
        lock (schemaVersions)
            schemaVersions.Add(scriptName);
    }
}
