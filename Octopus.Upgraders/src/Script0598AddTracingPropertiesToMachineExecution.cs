/*
 * Adds SpanId, StartTime and TraceParent columns to MachineExecution, using the same
 * add-then-drop-default pattern as the other execution tables.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0598AddTracingPropertiesToMachineExecution : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Existing rows take the default values. WITH VALUES is what makes the nullable StartTime
        // get its default rather than NULL. After the drops, inserts that omit SpanId or
        // TraceParent fail as NOT NULL violations, and an omitted StartTime is stored as NULL.
        commandExecutor.ExecuteNonQuery(@"-- Step 1: Add columns with default constraints to populate the new columns for existing rows
ALTER TABLE [Executions].[MachineExecution] ADD [SpanId] char(16) NOT NULL CONSTRAINT DF_MachineExecution_SpanId DEFAULT '0000000000000001';
ALTER TABLE [Executions].[MachineExecution] ADD [StartTime] datetimeoffset NULL CONSTRAINT DF_MachineExecution_StartTime DEFAULT '2025-09-10T00:00:00.0000000+00:00' WITH VALUES;
ALTER TABLE [Executions].[MachineExecution] ADD [TraceParent] char(55) NOT NULL CONSTRAINT DF_MachineExecution_TraceParent DEFAULT '00-00000000000000000000000000000001-0000000000000001-01';

-- Step 2: Remove the default constraints, requiring these values to be supplied for new rows
ALTER TABLE [Executions].[MachineExecution] DROP CONSTRAINT DF_MachineExecution_SpanId;
ALTER TABLE [Executions].[MachineExecution] DROP CONSTRAINT DF_MachineExecution_StartTime;
ALTER TABLE [Executions].[MachineExecution] DROP CONSTRAINT DF_MachineExecution_TraceParent;");
    }
}
