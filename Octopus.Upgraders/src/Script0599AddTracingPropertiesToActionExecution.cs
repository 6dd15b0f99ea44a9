/*
 * Adds SpanId, StartTime and TraceParent columns to ActionExecution, backfilling existing rows and
 * then removing the defaults.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0599AddTracingPropertiesToActionExecution : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The NOT NULL columns are backfilled by their defaults automatically, and the nullable
        // StartTime only because of WITH VALUES. Once the constraints are dropped, callers must
        // set SpanId and TraceParent on every new ActionExecution row, while StartTime may stay
        // NULL.
        commandExecutor.ExecuteNonQuery(@"-- Step 1: Add columns with default constraints to populate the new columns for existing rows
ALTER TABLE [Executions].[ActionExecution] ADD [SpanId] char(16) NOT NULL CONSTRAINT DF_ActionExecution_SpanId DEFAULT '0000000000000001';
ALTER TABLE [Executions].[ActionExecution] ADD [StartTime] datetimeoffset NULL CONSTRAINT DF_ActionExecution_StartTime DEFAULT '2025-09-10T00:00:00.0000000+00:00' WITH VALUES;
ALTER TABLE [Executions].[ActionExecution] ADD [TraceParent] char(55) NOT NULL CONSTRAINT DF_ActionExecution_TraceParent DEFAULT '00-00000000000000000000000000000001-0000000000000001-01';

-- Step 2: Remove the default constraints, requiring these values to be supplied for new rows
ALTER TABLE [Executions].[ActionExecution] DROP CONSTRAINT DF_ActionExecution_SpanId;
ALTER TABLE [Executions].[ActionExecution] DROP CONSTRAINT DF_ActionExecution_StartTime;
ALTER TABLE [Executions].[ActionExecution] DROP CONSTRAINT DF_ActionExecution_TraceParent;");
    }
}
