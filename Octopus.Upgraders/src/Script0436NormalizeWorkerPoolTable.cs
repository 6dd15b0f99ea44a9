/*
 * Moves Description and WorkerType out of WorkerPool's JSON column into real columns, adds
 * LastModified, and then drops JSON. UpgradeSql runs four batches in a fixed order. The new
 * columns must exist before the update fills them. LastModified must be filled before it is made
 * NOT NULL, or that ALTER fails on null rows. JSON is dropped only after it has been read.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0436NormalizeWorkerPoolTable : UpgradeScript
{
    const string UpdateSchema = @"PRINT 'Normalization - WorkerPool: Updating schema'

ALTER TABLE [dbo].[WorkerPool] ADD
    [Description] NVARCHAR(MAX) NULL,
    [WorkerType] NVARCHAR(MAX) NULL,
    [LastModified] DATETIMEOFFSET(7) NULL";

    /// <summary>
    /// COALESCE(NULLIF(JSON, ''), '{}') turns a null or empty JSON value into an empty object.
    /// OUTER APPLY keeps every pool row. Such rows end up with null Description and WorkerType.
    /// Every row gets the minimum date as LastModified.
    /// </summary>
    const string MigrateData = @"PRINT 'Normalization - WorkerPool: Migrating data to new schema'

UPDATE wp SET
    [Description] = json.[Description],
    [WorkerType] = json.[WorkerType],
    [LastModified] = '0001-01-01 00:00:00'
FROM [dbo].[WorkerPool] AS wp
OUTER APPLY OPENJSON(COALESCE(NULLIF(wp.[JSON], ''), '{}')) WITH (
    [Description] NVARCHAR(MAX) '$.Description',
    [WorkerType] NVARCHAR(MAX) '$.WorkerType'
) AS json";

    /// <summary>
    /// Only LastModified becomes NOT NULL; Description and WorkerType stay nullable.
    /// </summary>
    const string RemoveNullableColumns = @"PRINT 'Normalization - WorkerPool: Removing nullability from columns'

ALTER TABLE [dbo].[WorkerPool] ALTER COLUMN [LastModified] DATETIMEOFFSET(7) NOT NULL";

    const string DropJsonColumn = @"PRINT 'Normalization - WorkerPool: Dropping JSON column'

ALTER TABLE [dbo].[WorkerPool] DROP COLUMN [JSON]";

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(UpdateSchema);
        commandExecutor.ExecuteNonQuery(MigrateData);
        commandExecutor.ExecuteNonQuery(RemoveNullableColumns);
        commandExecutor.ExecuteNonQuery(DropJsonColumn);
    }
}
