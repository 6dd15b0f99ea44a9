/*
 * Creates four transport queue tables in the NSB schema, one for each execution-related error
 * endpoint, unless they already exist. UpgradeSql supplies the endpoint names.
 * CreateTransportQueue builds the bracketed table and index names for each endpoint, fills the
 * shared SQL template with them and runs it. Export sets are not changed.
 */
using DbUp.Engine;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0606AddCustomErrorQueuesForExecutionRelatedEndpoints : UpgradeScript
{
    private const string SchemaName = "NSB";
    /// <summary>
    /// In the template, {0} is the table, {1} is the RowVersion index and {2} is the Expires index.
    /// The table's existence is checked before and again after taking an exclusive app lock named
    /// after the table, so concurrent runs create it once. The CATCH block releases the lock before
    /// rethrowing.
    /// </summary>
    private const string CreateTransportQueueSql = @"
IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'{0}')
        AND type in (N'U'))
RETURN

EXEC sp_getapplock @Resource = '{0}_lock', @LockMode = 'Exclusive'

IF EXISTS (
    SELECT *
    FROM sys.objects
    WHERE object_id = OBJECT_ID(N'{0}')
        AND type in (N'U'))
BEGIN
    EXEC sp_releaseapplock @Resource = '{0}_lock'
    RETURN
END

BEGIN TRY
    CREATE TABLE {0} (
        Id uniqueidentifier NOT NULL,
        CorrelationId varchar(255),
        ReplyToAddress varchar(255),
        Recoverable bit NOT NULL,
        Expires datetime,
        Headers nvarchar(max) NOT NULL,
        Body varbinary(max),
        RowVersion bigint IDENTITY(1,1) NOT NULL
    );

    CREATE NONCLUSTERED INDEX {1} ON {0}
    (
	    [RowVersion] ASC
    )

    CREATE NONCLUSTERED INDEX {2} ON {0}
    (
        Expires
    )
    INCLUDE
    (
        Id,
        RowVersion
    )
    WHERE
        Expires IS NOT NULL
END TRY
BEGIN CATCH
    EXEC sp_releaseapplock @Resource = '{0}_lock';
    THROW;
END CATCH;

EXEC sp_releaseapplock @Resource = '{0}_lock'";

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Each call is independent and skips a queue table that already exists, so re-running this
        // method creates only the missing ones.
        CreateTransportQueue(commandExecutor, "AtMostOnceExecutionsEndpoint_Error");
        CreateTransportQueue(commandExecutor, "CoreEndpoint_Error");
        CreateTransportQueue(commandExecutor, "ExecutionsEndpoint_Error");
        CreateTransportQueue(commandExecutor, "LowDbUsageExecutionsEndpoint_Error");
    }

    /// <summary>
    /// For endpoint CoreEndpoint_Error this yields table [NSB].[CoreEndpoint_Error], index
    /// [IX_NSB_CoreEndpoint_Error_Row_Version] and index [IX_NSB_CoreEndpoint_Error_Expires]. The
    /// endpoint name is inserted as-is inside the brackets.
    /// </summary>
    private void CreateTransportQueue(IDbCommandExecutor commandExecutor, string endpointName)
    {
        var tableName = $"[{SchemaName}].[{endpointName}]";
        var rowVersionIndexName = $"[IX_{SchemaName}_{endpointName}_Row_Version]";
        var expiresIndexName = $"[IX_{SchemaName}_{endpointName}_Expires]";
        var createSql = string.Format(CreateTransportQueueSql, tableName, rowVersionIndexName, expiresIndexName);
        commandExecutor.ExecuteNonQuery(createSql);
    }
}
