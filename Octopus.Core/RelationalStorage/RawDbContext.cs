using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Octopus.Core.RelationalStorage;

/// <summary>
/// The database behind a raw transaction: documents are saved with the transaction, and raw SQL
/// goes to the database connection (the SQL Server stand-in here), with its values as parameters.
/// </summary>
public class RawDbContext(Func<IDbConnection> connect)
{
    public RawDatabase Database { get; } = new(connect);

    /// <summary>Writes go to the transaction's documents as they are made, so nothing waits here.</summary>
    public int SaveChanges() => 0;
}

public class RawDatabase(Func<IDbConnection> connect)
{
    /// <summary>Runs the query as it is written; each row's one column is a T.</summary>
    public IReadOnlyList<T> SqlQueryRaw<T>(string sql)
    {
        using var connection = connect();
        connection.Open();
        using var command = Command(connection, sql, new CommandParameterValues());
        using var reader = command.ExecuteReader();
        var rows = new List<T>();
        while (reader.Read())
            rows.Add(JToken.FromObject(reader.GetValue(0)).ToObject<T>()!);
        return rows;
    }

    /// <summary>Runs the query with its interpolated values as parameters; each row's columns fill a T.</summary>
    public IReadOnlyList<T> SqlQuery<T>(FormattableString sql)
    {
        var arguments = sql.GetArguments();
        var parameters = new CommandParameterValues();
        for (var i = 0; i < arguments.Length; i++)
            parameters.Add("p" + i, arguments[i]);
        var text = string.Format(CultureInfo.InvariantCulture, sql.Format, Enumerable.Range(0, arguments.Length).Select(i => (object)("@p" + i)).ToArray());

        using var connection = connect();
        connection.Open();
        using var command = Command(connection, text, parameters);
        using var reader = command.ExecuteReader();
        var rows = new List<T>();
        while (reader.Read())
        {
            var row = new JObject();
            for (var i = 0; i < reader.FieldCount; i++)
                row[reader.GetName(i)] = reader.IsDBNull(i) ? JValue.CreateNull() : JToken.FromObject(reader.GetValue(i));
            rows.Add(row.ToObject<T>()!);
        }

        return rows;
    }

    public T ExecuteScalar<T>(string query, CommandParameterValues parameters)
    {
        using var connection = connect();
        connection.Open();
        using var command = Command(connection, query, parameters);
        var value = command.ExecuteScalar();
        return value is null or DBNull ? default! : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }

    static IDbCommand Command(IDbConnection connection, string text, CommandParameterValues parameters)
    {
        var command = connection.CreateCommand();
        command.CommandText = text;
        foreach (var (name, value) in parameters)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = "@" + name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        return command;
    }
}
