// Stand-in for SQL Server: the parameters of a command, of whatever provider's parameter type.
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SqlServerStandIn;

public class SqlStandInParameterCollection : List<object>, IDataParameterCollection
{
    public object this[string parameterName]
    {
        get => this.Cast<IDataParameter>().First(p => p.ParameterName == parameterName);
        set => this[IndexOf(parameterName)] = value;
    }

    public bool Contains(string parameterName) => IndexOf(parameterName) >= 0;
    public int IndexOf(string parameterName) => FindIndex(p => ((IDataParameter)p).ParameterName == parameterName);
    public void RemoveAt(string parameterName) => RemoveAt(IndexOf(parameterName));
}
