// Stand-in for SQL Server: the rows of the stand-in database. Only the plainest statements touch
// them: a one-row INSERT ... VALUES, and SELECT, UPDATE ... SET and DELETE on one table whose
// conditions, if any, are "column = value", "column LIKE value" or "column NOT LIKE value" joined by
// AND, where each value is a parameter, a string or number literal, or NULL. Any other statement is only recorded, and a query of any other shape finds no rows.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

class SqlStandInTables
{
    const string Table = @"(?<table>(\[?\w+\]?\.)?\[?\w+\]?)";
    const string Value = @"(@\w+|N?'(?:[^']|'')*'|-?\d+(?:\.\d+)?|NULL)";
    const string Condition = @"\[?(?<whereColumn>\w+)\]?\s*(?<whereOperator>=|NOT\s+LIKE|LIKE)\s*(?<whereValue>" + Value + ")";
    const string Where = @"(\s+WHERE\s+" + Condition + @"(\s+AND\s+" + Condition + @")*)?\s*;?\s*$";
    const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

    static readonly Regex Insert = new(@"^\s*INSERT\s+INTO\s+" + Table + @"\s*\((?<columns>[^)]*)\)\s*VALUES\s*\((?<values>\s*" + Value + @"\s*(,\s*" + Value + @"\s*)*)\)\s*;?\s*$", Options);
    static readonly Regex Select = new(@"^\s*SELECT\s+((?<count>COUNT(_BIG)?\s*\(\s*(\*|\[?\w+\]?)\s*\))|(?<columns>\*|\[?\w+\]?(\s*,\s*\[?\w+\]?)*))\s+FROM\s+" + Table + Where, Options);
    static readonly Regex Update = new(@"^\s*UPDATE\s+" + Table + @"\s+SET\s+\[?(?<setColumn>\w+)\]?\s*=\s*(?<setValue>" + Value + ")" + Where, Options);
    static readonly Regex Delete = new(@"^\s*DELETE\s+FROM\s+" + Table + Where, Options);
    static readonly Regex Values = new(Value, Options);
    static readonly Regex AnyCount = new(@"^\s*SELECT\s+(?<count>COUNT(_BIG)?)\s*\(", Options);

    /// <summary>
    /// Rows are kept by table name alone, with the schema dropped, so [dbo].[T] and [other].[T]
    /// share one list, unlike SQL Server. No identity, default or column type is applied to
    /// inserted values.
    /// </summary>
    readonly Dictionary<string, List<Dictionary<string, object?>>> tables = new(StringComparer.OrdinalIgnoreCase);

    public void Execute(IDbCommand command)
    {
        var text = command.CommandText;
        Match match;
        if ((match = Insert.Match(text)).Success)
        {
            var columns = match.Groups["columns"].Value.Split(',').Select(Column).ToArray();
            var values = Values.Matches(match.Groups["values"].Value).Select(v => Evaluate(v.Value, command)).ToArray();
            if (columns.Length != values.Length)
                return;
            var row = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i < columns.Length; i++)
                row[columns[i]] = values[i];
            Rows(match).Add(row);
        }
        else if ((match = Update.Match(text)).Success)
        {
            var value = Evaluate(match.Groups["setValue"].Value, command);
            foreach (var row in Matching(match, command))
                row[match.Groups["setColumn"].Value] = value;
        }
        else if ((match = Delete.Match(text)).Success)
        {
            var rows = Rows(match);
            foreach (var row in Matching(match, command).ToList())
                rows.Remove(row);
        }
    }

    public DataTable Query(IDbCommand command)
    {
        var result = new DataTable();
        var match = Select.Match(command.CommandText);
        if (!match.Success)
        {
            // A count over no rows still answers one row.
            var count = AnyCount.Match(command.CommandText);
            if (count.Success)
                AddCount(result, count, 0);
            return result;
        }

        var rows = Matching(match, command).ToList();
        if (match.Groups["count"].Success)
        {
            AddCount(result, match, rows.Count);
            return result;
        }

        var columns = match.Groups["columns"].Value.Trim() == "*"
            ? rows.SelectMany(r => r.Keys).Distinct(StringComparer.OrdinalIgnoreCase).ToArray()
            : match.Groups["columns"].Value.Split(',').Select(Column).ToArray();
        foreach (var column in columns)
            result.Columns.Add(column, typeof(object));
        foreach (var row in rows)
            result.Rows.Add(columns.Select(c => row.GetValueOrDefault(c) ?? DBNull.Value).ToArray());
        return result;
    }

    static void AddCount(DataTable result, Match match, int count)
    {
        var isBig = match.Groups["count"].Value.StartsWith("COUNT_BIG", StringComparison.OrdinalIgnoreCase);
        result.Columns.Add("", isBig ? typeof(long) : typeof(int));
        result.Rows.Add(isBig ? (object)(long)count : count);
    }

    List<Dictionary<string, object?>> Rows(Match match)
    {
        var name = match.Groups["table"].Value.Split('.').Last().Trim('[', ']');
        if (!tables.TryGetValue(name, out var rows))
            tables[name] = rows = new List<Dictionary<string, object?>>();
        return rows;
    }

    IEnumerable<Dictionary<string, object?>> Matching(Match match, IDbCommand command)
    {
        IEnumerable<Dictionary<string, object?>> rows = Rows(match);
        for (var i = 0; i < match.Groups["whereColumn"].Captures.Count; i++)
        {
            var column = match.Groups["whereColumn"].Captures[i].Value;
            var value = Convert.ToString(Evaluate(match.Groups["whereValue"].Captures[i].Value, command), CultureInfo.InvariantCulture);
            var operation = match.Groups["whereOperator"].Captures[i].Value;
            // LIKE knows only % and _ here. Bracket ranges and ESCAPE are matched as literal text,
            // unlike SQL Server.
            var like = operation == "=" ? null : new Regex("^" + Regex.Escape(value ?? "").Replace("%", ".*").Replace("_", ".") + "$", Options);
            var negated = operation.StartsWith("NOT", StringComparison.OrdinalIgnoreCase);
            rows = rows.Where(r =>
            {
                var cell = Convert.ToString(r.GetValueOrDefault(column), CultureInfo.InvariantCulture);
                // "= NULL" matches rows whose column is null or absent, where SQL Server with
                // ANSI_NULLS on matches none. "=" compares the invariant text exactly, so case
                // counts and a literal 1.0 ("1.0") differs from a stored 1 ("1"), unlike SQL
                // Server's default case-insensitive collation and numeric comparison.
                return like == null ? Equals(cell, value) : cell != null && like.IsMatch(cell) != negated;
            });
        }
        return rows;
    }

    static string Column(string text) => text.Trim().Trim('[', ']');

    static object? Evaluate(string value, IDbCommand command)
    {
        if (value.StartsWith('@'))
        {
            var name = value.TrimStart('@');
            var parameter = command.Parameters.Cast<IDataParameter>().FirstOrDefault(p => p.ParameterName.TrimStart('@').Equals(name, StringComparison.OrdinalIgnoreCase));
            return parameter?.Value is DBNull ? null : parameter?.Value;
        }
        if (value.Equals("NULL", StringComparison.OrdinalIgnoreCase))
            return null;
        if (value.EndsWith('\''))
            return value.Substring(value.IndexOf('\'') + 1, value.Length - value.IndexOf('\'') - 2).Replace("''", "'");
        return decimal.Parse(value, CultureInfo.InvariantCulture);
    }
}
