// Stand-in for SQL Server: a parameter made by a stand-in command.
using System.Data;

namespace SqlServerStandIn;

public class SqlStandInParameter : IDbDataParameter
{
    public DbType DbType { get; set; }
    public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
    /// <summary>
    /// Always true here; SqlParameter's IsNullable is settable and defaults to false.
    /// </summary>
    public bool IsNullable => true;
    public string ParameterName { get; set; } = "";
    public string SourceColumn { get; set; } = "";
    public DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
    public object? Value { get; set; }
    public byte Precision { get; set; }
    public byte Scale { get; set; }
    public int Size { get; set; }
}
