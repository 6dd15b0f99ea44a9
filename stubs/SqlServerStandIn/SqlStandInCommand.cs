// Stand-in for SQL Server: a command that the stand-in database records when it runs.
using System.Data;

namespace SqlServerStandIn;

public class SqlStandInCommand(SqlStandInDatabase database) : IDbCommand
{
    public string CommandText { get; set; } = "";
    public int CommandTimeout { get; set; }
    public CommandType CommandType { get; set; } = CommandType.Text;
    public IDbConnection? Connection { get; set; }
    public IDataParameterCollection Parameters { get; } = new SqlStandInParameterCollection();
    public IDbTransaction? Transaction { get; set; }
    public UpdateRowSource UpdatedRowSource { get; set; }

    public void Cancel() { }
    public IDbDataParameter CreateParameter() => new SqlStandInParameter();
    public void Prepare() { }
    public void Dispose() { }

    /// <summary>
    /// Always reports 0 rows affected and only records the command; SQL Server's SqlCommand returns
    /// the number of rows the statement changed.
    /// </summary>
    public int ExecuteNonQuery()
    {
        database.Record(this);
        return 0;
    }

    public IDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);

    public IDataReader ExecuteReader(CommandBehavior behavior)
    {
        database.Record(this);
        return database.Read(this);
    }

    public object? ExecuteScalar()
    {
        database.Record(this);
        return database.Scalar(this);
    }
}
