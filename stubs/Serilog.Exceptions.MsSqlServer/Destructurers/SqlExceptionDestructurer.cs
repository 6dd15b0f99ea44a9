// Stand-in for Serilog.Exceptions.MsSqlServer (not served): adds a SqlException's own fields to
// the exception details.
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using Serilog.Exceptions.Core;
using Serilog.Exceptions.Destructurers;

namespace Serilog.Exceptions.MsSqlServer.Destructurers;

public class SqlExceptionDestructurer : ExceptionDestructurer
{
    public override Type[] TargetTypes => [typeof(SqlException)];

    public override void Destructure(Exception exception, IExceptionPropertiesBag propertiesBag, Func<Exception, IReadOnlyDictionary<string, object?>?> destructureException)
    {
        base.Destructure(exception, propertiesBag, destructureException);

        var sqlException = (SqlException)exception;
        propertiesBag.AddProperty(nameof(SqlException.ClientConnectionId), sqlException.ClientConnectionId);
        propertiesBag.AddProperty(nameof(SqlException.Class), sqlException.Class);
        propertiesBag.AddProperty(nameof(SqlException.LineNumber), sqlException.LineNumber);
        propertiesBag.AddProperty(nameof(SqlException.Number), sqlException.Number);
        propertiesBag.AddProperty(nameof(SqlException.Server), sqlException.Server);
        propertiesBag.AddProperty(nameof(SqlException.State), sqlException.State);
        propertiesBag.AddProperty(nameof(SqlException.Procedure), sqlException.Procedure);
    }
}
