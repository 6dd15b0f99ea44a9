/*
 * Creates the NSB-schema tables for CoreEndpoint: a transport queue, a delayed queue and an
 * outbox, each with its indexes. All object names are built from SchemaName, EndpointName and
 * TablePrefix in constant expressions. The two queue scripts are composite-format templates that
 * string.Format fills in UpgradeSql, while the outbox script has its names concatenated in
 * directly. Each script checks sys.objects or sys.indexes and creates only what is missing, so
 * tables that already exist are left as they are.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;


namespace Octopus.Upgraders.UpgradeScripts;

public class Script0419AddNsbCoreTables : UpgradeScript
{
    private const string SchemaName = "NSB";

    private const string EndpointName = "CoreEndpoint";

    /// <summary>
    /// Worked example: TablePrefix is CoreEndpoint_, so the outbox becomes
    /// [NSB].[CoreEndpoint_OutboxData] with primary key
    /// [PK_NSB_CoreEndpoint_OutboxData_Message_Id].
    /// </summary>
    private const string TablePrefix = EndpointName + "_";

    private const string EndpointQueue = "[" + SchemaName + "].[" + EndpointName + "]";

    /// <summary>
    /// Index names follow IX_NSB_ plus endpoint plus purpose, giving
    /// [IX_NSB_CoreEndpoint_Row_Version]. The delayed index drops the dot, giving
    /// [IX_NSB_CoreEndpointDelayed_Due], while the delayed table itself is
    /// [NSB].[CoreEndpoint.Delayed].
    /// </summary>
    private const string EndpointQueueRowVersionIndex = "[IX_NSB_" + EndpointName + "_Row_Version]";

    private const string EndpointQueueExpiresIndex = "[IX_NSB_" + EndpointName + "_Expires]";

    private const string EndpointDelayedQueue = "[" + SchemaName + "].[" + EndpointName + ".Delayed]";

    private const string EndpointDelayedQueueDueIndex = "[IX_NSB_" + EndpointName + "Delayed_Due]";

    private const string OutboxName = TablePrefix + "OutboxData";

    private const string OutboxPrimaryKey = "[PK_NSB_" + TablePrefix + "OutboxData_Message_Id]";

    private const string OutboxDispatchedDefaultConstraint = "[DF_NSB_" + TablePrefix + "OutboxData_Dispatched]";

    private const string OutboxDispatchedAtIndex = "IX_NSB_" + TablePrefix + "OutboxData_Dispatched_At";

    private const string CreateOutbox =
        @"
declare @tableName nvarchar(max) = '[" + SchemaName + "].[" + TablePrefix + @"OutboxData]';

if not exists (
    select * from sys.objects
    where
        object_id = object_id(@tableName)
        and type in ('U')
)
begin
declare @createTable nvarchar(max);
set @createTable = '
    create table ' + @tableName + '(
        MessageId nvarchar(200) not null constraint " + OutboxPrimaryKey + @" primary key nonclustered,
        Dispatched bit not null constraint " + OutboxDispatchedDefaultConstraint + @" default 0,
        DispatchedAt datetime,
        PersistenceVersion varchar(23) not null,
        Operations nvarchar(max) not null
    )
';
exec(@createTable);
end

if not exists
(
    select *
    from sys.indexes
    where
        name = '" + OutboxDispatchedAtIndex + @"' and
        object_id = object_id(@tableName)
)
begin
  declare @createDispatchedAtIndex nvarchar(max);
  set @createDispatchedAtIndex = '
  create index [" + OutboxDispatchedAtIndex + @"]
  on ' + @tableName + '(DispatchedAt) where Dispatched = 1;';
  exec(@createDispatchedAtIndex);
end
";

    /// <summary>
    /// Placeholders: {0} is the queue table, {1} the RowVersion index and {2} the filtered Expires
    /// index. The existence check is repeated after an exclusive application lock named after the
    /// table is taken, so concurrent runs create the table once. CATCH releases the lock before
    /// rethrowing, so a failed create does not leave it held.
    /// </summary>
    private const string CreateTransportQueue =
        @"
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
    /// Uses the same lock and double check as the transport queue, with {0} as the delayed table
    /// and {1} as its index on Due.
    /// </summary>
    private const string CreateTransportDelayedQueue =
        @"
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

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The braces in these templates are only placeholders, so any literal brace added to the
        // SQL would have to be doubled for string.Format.
        commandExecutor.ExecuteNonQuery(string.Format(CreateTransportQueue, EndpointQueue, EndpointQueueRowVersionIndex, EndpointQueueExpiresIndex));
        commandExecutor.ExecuteNonQuery(string.Format(CreateTransportDelayedQueue, EndpointDelayedQueue, EndpointDelayedQueueDueIndex));
        // CreateOutbox needs no formatting, since its names were concatenated into the constant.
        commandExecutor.ExecuteNonQuery(CreateOutbox, new Dictionary<string, object>
        {
            { "schema", SchemaName },
            { "tablePrefix", TablePrefix }
        });
    }
}
