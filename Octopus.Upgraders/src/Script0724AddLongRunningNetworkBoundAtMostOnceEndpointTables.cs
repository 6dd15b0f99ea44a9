/*
 * Creates the SQL Server tables for one message transport endpoint in the NSB schema: a main
 * queue, a delayed queue and an error queue. Each table comes from a T-SQL template, and
 * string.Format fills its {0}, {1} and {2} placeholders with the table name and index names. Each
 * template returns early if its table already exists, so rerunning it leaves existing tables
 * alone. UpgradeSql builds the main queue, then the delayed queue, then the error queue; export
 * sets are untouched.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// Adds tables required by the pinned long-running transport for network-bound external resources.
    /// </summary>
    public class Script0724AddLongRunningNetworkBoundAtMostOnceEndpointTables : UpgradeScript
    {
        const string SchemaName = "NSB";
        const string EndpointName = "LongRunningNetworkBoundAtMostOnceEndpoint";
        /// <summary>
        /// Bracketed two-part names; for example, EndpointQueue becomes
        /// [NSB].[LongRunningNetworkBoundAtMostOnceEndpoint].
        /// </summary>
        const string EndpointQueue = $"[{SchemaName}].[{EndpointName}]";
        const string EndpointQueueRowVersionIndex = $"[IX_{SchemaName}_{EndpointName}_Row_Version]";
        const string EndpointQueueExpiresIndex = $"[IX_{SchemaName}_{EndpointName}_Expires]";
        /// <summary>
        /// The dot sits inside the brackets, so this is one table named
        /// LongRunningNetworkBoundAtMostOnceEndpoint.Delayed in the NSB schema.
        /// </summary>
        const string EndpointDelayedQueue = $"[{SchemaName}].[{EndpointName}.Delayed]";
        const string EndpointDelayedQueueDueIndex = $"[IX_{SchemaName}_{EndpointName}Delayed_Due]";

        /// <summary>
        /// The existence check runs twice. It runs once before taking the exclusive app lock named
        /// after the table, and again under the lock, so a run that waited for the lock sees a
        /// table created meanwhile and returns. On any error, CATCH releases the lock before
        /// rethrowing. RowVersion is an identity counter indexed for ordered reads. The Expires
        /// index covers only rows with an expiry and includes Id and RowVersion, so those lookups
        /// need no table access.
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
        /// Uses the same lock and double-check pattern. The delayed table has no Id: it holds
        /// Headers, Body, a required Due time and an identity RowVersion, with one index on Due.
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

        const string CreateErrorTransportQueueSql = @"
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
            //nothing to export
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Argument order must match the placeholders: the table name fills {0}, the row
            // version index {1} and the expires index {2}.
            commandExecutor.ExecuteNonQuery(string.Format(CreateTransportQueue, EndpointQueue, EndpointQueueRowVersionIndex, EndpointQueueExpiresIndex));
            commandExecutor.ExecuteNonQuery(string.Format(CreateTransportDelayedQueue, EndpointDelayedQueue, EndpointDelayedQueueDueIndex));
            CreateErrorTransportQueue(commandExecutor, "LongRunningNetworkBoundAtMostOnceEndpoint_Error");
        }

        /// <summary>
        /// Builds the same three names from the given endpoint name and runs the main queue
        /// template, so the error table gets the main queue's columns and indexes. With
        /// "LongRunningNetworkBoundAtMostOnceEndpoint_Error", the table is
        /// [NSB].[LongRunningNetworkBoundAtMostOnceEndpoint_Error].
        /// </summary>
        void CreateErrorTransportQueue(IDbCommandExecutor commandExecutor, string endpointName)
        {
            string EndpointQueue = $"[{SchemaName}].[{endpointName}]";
            string EndpointQueueRowVersionIndex = $"[IX_{SchemaName}_{endpointName}_Row_Version]";
            string EndpointQueueExpiresIndex = $"[IX_{SchemaName}_{endpointName}_Expires]";

            var sql = string.Format(CreateTransportQueue, EndpointQueue, EndpointQueueRowVersionIndex, EndpointQueueExpiresIndex);
            commandExecutor.ExecuteNonQuery(sql);
        }
    }
}
