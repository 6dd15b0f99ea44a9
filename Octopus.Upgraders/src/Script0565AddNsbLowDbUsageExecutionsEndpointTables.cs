/*
 * Creates two message tables in the NSB schema, a main queue and a delayed queue, for
 * LowDbUsageExecutionsEndpoint. Each table comes from a SQL template filled in with string.Format.
 * Each template skips its work if the table already exists, and it takes an exclusive application
 * lock around the creation so two sessions cannot both create the table. The export set is left
 * unchanged.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0565AddNsbLowDbUsageExecutionsEndpointTables : UpgradeScript
{
    private const string SchemaName = "NSB";
    private const string EndpointName = "LowDbUsageExecutionsEndpoint";

    /// <summary>
    /// These bracketed names are put into the templates as they are. OBJECT_ID(N'{0}') then
    /// resolves them as a schema-qualified name.
    /// </summary>
    private const string EndpointQueue = "[NSB].[LowDbUsageExecutionsEndpoint]";
    private const string EndpointQueueRowVersionIndex = "[IX_NSB_LowDbUsageExecutionsEndpoint_Row_Version]";
    private const string EndpointQueueExpiresIndex = "[IX_NSB_LowDbUsageExecutionsEndpoint_Expires]";

    /// <summary>
    /// The dot sits inside the brackets, so LowDbUsageExecutionsEndpoint.Delayed is a single table
    /// name rather than a schema and table.
    /// </summary>
    private const string EndpointDelayedQueue = "[NSB].[LowDbUsageExecutionsEndpoint.Delayed]";
    private const string EndpointDelayedQueueDueIndex = "[IX_NSB_LowDbUsageExecutionsEndpointDelayed_Due]";
    /// <summary>
    /// {0} is the table, {1} the RowVersion index and {2} the Expires index. The first EXISTS check
    /// returns without locking when the table is already there. The second check, made under the
    /// lock, catches a table created by another session between the two checks. On error, the CATCH
    /// releases the lock before rethrowing so it is not left held. The Expires index is filtered to
    /// rows where Expires IS NOT NULL. Any literal brace added to this text would have to be
    /// doubled, or string.Format throws a FormatException.
    /// </summary>
    const string CreateTransportQueue = @"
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

    /// <summary>
    /// Uses only {0} for the table and {1} for the Due index, following the same check, lock,
    /// recheck and release pattern. Due is NOT NULL, so every delayed row appears in that index.
    /// </summary>
    const string CreateTransportDelayedQueue = @"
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
        Headers nvarchar(max) NOT NULL,
        Body varbinary(max),
        Due datetime NOT NULL,
        RowVersion bigint IDENTITY(1,1) NOT NULL
    );

    CREATE NONCLUSTERED INDEX {1} ON {0}
    (
        [Due]
    )
END TRY
BEGIN CATCH
    EXEC sp_releaseapplock @Resource = '{0}_lock';
    THROW;
END CATCH;

EXEC sp_releaseapplock @Resource = '{0}_lock'
";

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // For example, {0} becomes [NSB].[LowDbUsageExecutionsEndpoint], so the lock resource is
        // '[NSB].[LowDbUsageExecutionsEndpoint]_lock'.
        commandExecutor.ExecuteNonQuery(string.Format(CreateTransportQueue, EndpointQueue, EndpointQueueRowVersionIndex, EndpointQueueExpiresIndex));
        // Only two arguments are passed because the delayed template has no {2} placeholder.
        commandExecutor.ExecuteNonQuery(string.Format(CreateTransportDelayedQueue, EndpointDelayedQueue, EndpointDelayedQueueDueIndex));
    }
}
