/*
 * Adds a Timeout to each Halibut queue item: the column is added as nullable, existing rows are
 * backfilled from Created, then the column is made NOT NULL.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0349AddTimeoutToHalibutMessageQueueItem : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // No migration for export/import (Octopus servers are upgraded in place)
        // See comments in ExportHandler.IncludeScriptRunnerInfo
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(
            @"
ALTER TABLE dbo.HalibutMessageQueueItem
ADD [Timeout] [DateTimeOffset] NULL;
");

        // Requests get Created + 120 seconds and responses get Created + 600 seconds, e.g. a
        // request created at 10:00:00 times out at 10:02:00.
        commandExecutor.ExecuteNonQuery(
            @"
-- Default existing items to be based on the HalibutLimits statics
-- This is incorrect but mirrors the live logic used in the code before we store the timeout date for an item
-- By the time we upgrade, any items in the queue will be orphaned as the in process thread running the deployment would be have been terminated

UPDATE dbo.HalibutMessageQueueItem
SET [Timeout] = DATEADD(second, 120, [Created])
WHERE MessageType = 'RequestMessage';

UPDATE dbo.HalibutMessageQueueItem
SET [Timeout] = DATEADD(second, 600, [Created])
WHERE MessageType = 'ResponseMessage';
");

        // Any existing row whose MessageType matched neither update is still NULL and would make
        // this change fail.
        commandExecutor.ExecuteNonQuery(
            @"
ALTER TABLE dbo.HalibutMessageQueueItem
ALTER COLUMN [Timeout] [DateTimeOffset] NOT NULL;
");
    }
}
