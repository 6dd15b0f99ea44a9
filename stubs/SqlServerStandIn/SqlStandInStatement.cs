// Stand-in for SQL Server: one statement as it was sent, with its parameters by name.
using System.Collections.Generic;

namespace SqlServerStandIn;

public record SqlStandInStatement(string CommandText, IReadOnlyDictionary<string, object?> Parameters);
