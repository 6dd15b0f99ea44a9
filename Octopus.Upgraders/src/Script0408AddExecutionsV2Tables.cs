/*
 * Creates the NSB schema and the message tables inside it: error and endpoint queues, a delayed
 * queue, a subscription routing table and an outbox table. The queue and routing templates receive
 * their table and index names through string.Format placeholders, while the schema and outbox
 * scripts carry their names inline. Every script checks whether its object already exists, so
 * running it again leaves existing tables untouched. UpgradeExportSet does nothing.
 */
using System.Collections.Generic;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0408AddExecutionsV2Tables : UpgradeScript
    {
        private const string SchemaName = "NSB";

        private const string EndpointName = "OctopusServer";
        private const string TablePrefix = "OctopusServer_";

        private const string ErrorName = "error";
        /// <summary>
        /// Names keep their brackets because the templates paste them straight into SQL. For this
        /// queue, the lock resource becomes "[NSB].[error]_lock".
        /// </summary>
        private const string ErrorQueue = "[NSB].[error]";
        private const string ErrorQueueRowVersionIndex = "[IX_NSB_error_Row_Version]";
        private const string ErrorQueueExpiresIndex = "[IX_NSB_error_Expires]";

        private const string EndpointQueue = "[NSB].[OctopusServer]";
        private const string EndpointQueueRowVersionIndex = "[IX_NSB_OctopusServer_Row_Version]";
        private const string EndpointQueueExpiresIndex = "[IX_NSB_OctopusServer_Expires]";

        /// <summary>
        /// The dot sits inside the brackets, so it is part of the table name, not a schema
        /// separator.
        /// </summary>
        private const string EndpointDelayedQueue = "[NSB].[OctopusServer.Delayed]";
        private const string EndpointDelayedQueueDueIndex = "[IX_NSB_OctopusServerDelayed_Due]";

        private const string SubscriptionRoutingName = "SubscriptionRouting";
        private const string SubscriptionRouting = "[NSB].[SubscriptionRouting]";
        private const string SubscriptionRoutingPrimaryKey = "[PK_NSB_SubscriptionRouting_Endpoint_Topic]";

        private const string OutboxName = "OutboxData";
        private const string OutboxPrimaryKey = "[PK_NSB_OutboxData_Message_Id]";
        private const string OutboxDispatchedDefaultConstraint = "[DF_NSB_OutboxData_Dispatched]";
        private const string OutboxDispatchedAtIndex = "IX_NSB_OutboxData_Dispatched_At";

        /// <summary>
        /// CREATE SCHEMA must be the only statement in its batch, so it is run through exec inside
        /// the existence check.
        /// </summary>
        private const string CreateNsbSchema = @"
if not exists (
    select  *    
    from    sys.schemas
    where   name = N'NSB'
)
exec('create schema NSB');";

        /// <summary>
        /// The table and its index are checked separately, so a table that exists without the index
        /// still gets it. The index is keyed by DispatchedAt and covers only rows with Dispatched =
        /// 1.
        /// </summary>
        private const string CreateOutbox = @"
declare @tableName nvarchar(max) = '[NSB].[OctopusServer_OutboxData]';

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
        MessageId nvarchar(200) not null constraint [PK_NSB_OutboxData_Message_Id] primary key nonclustered,
        Dispatched bit not null constraint [DF_NSB_OutboxData_Dispatched] default 0,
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
        name = 'IX_NSB_OutboxData_Dispatched_At' and
        object_id = object_id(@tableName)
)
begin
  declare @createDispatchedAtIndex nvarchar(max);
  set @createDispatchedAtIndex = '
  create index [IX_NSB_OutboxData_Dispatched_At]
  on ' + @tableName + '(DispatchedAt) where Dispatched = 1;';
  exec(@createDispatchedAtIndex);
end
";

        /// <summary>
        /// {0} is the table and {1} is the primary key name. The first check returns without
        /// locking when the table exists. The second check runs under an exclusive application lock
        /// and stops a runner that waited while another one created the table. CATCH releases the
        /// lock before rethrowing.
        /// </summary>
        private const string CreateSubscriptionRouting = @"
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
        QueueAddress NVARCHAR(200) NOT NULL,
        Endpoint NVARCHAR(200) NOT NULL,
        Topic NVARCHAR(200) NOT NULL,
        CONSTRAINT {1} PRIMARY KEY CLUSTERED
        (
            Endpoint,
            Topic
        )
    )
END TRY
BEGIN CATCH
    EXEC sp_releaseapplock @Resource = '{0}_lock';
    THROW;
END CATCH;

EXEC sp_releaseapplock @Resource = '{0}_lock'
";

        /// <summary>
        /// {0} is the queue table and {1} and {2} are its index names, and the lock pattern matches
        /// the routing template. RowVersion is an identity starting at 1, so it grows with each
        /// insert. The Expires index holds only rows that have an expiry, and it includes Id and
        /// RowVersion.
        /// </summary>
        private const string CreateTransportQueue = @"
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
        /// {0} is the delayed table and {1} is the index on Due. Unlike a normal queue, this table
        /// has no Id, CorrelationId, ReplyToAddress, Recoverable or Expires columns.
        /// </summary>
        private const string CreateTransportDelayedQueue = @"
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

        /// <summary>
        /// The schema is created first because every later table is placed in NSB.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(CreateNsbSchema);

            // Queue Tables
            commandExecutor.ExecuteNonQuery(string.Format(CreateTransportQueue,
                ErrorQueue,
                ErrorQueueRowVersionIndex,
                ErrorQueueExpiresIndex));

            // Uses the same template as the error queue, so the endpoint queue has an identical
            // shape.
            commandExecutor.ExecuteNonQuery(string.Format(CreateTransportQueue,
                EndpointQueue,
                EndpointQueueRowVersionIndex,
                EndpointQueueExpiresIndex));

            commandExecutor.ExecuteNonQuery(string.Format(CreateTransportDelayedQueue,
                EndpointDelayedQueue,
                EndpointDelayedQueueDueIndex));

            // Subscription Tables
            commandExecutor.ExecuteNonQuery(string.Format(CreateSubscriptionRouting,
                SubscriptionRouting,
                SubscriptionRoutingPrimaryKey));

            // Outbox Tables
            commandExecutor.ExecuteNonQuery(CreateOutbox, new Dictionary<string, object>
            {
                { "schema", SchemaName },
                { "tablePrefix", TablePrefix }
            });
        }
    }
}
