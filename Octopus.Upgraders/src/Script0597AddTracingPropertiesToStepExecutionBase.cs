/*
 * Adds SpanId, StartTime and TraceParent tracing columns to StepExecutionBase. Existing rows are
 * filled from default constraints that are dropped in the same batch.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0597AddTracingPropertiesToStepExecutionBase : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // For the NOT NULL columns, SQL Server applies the default to existing rows by itself.
        // StartTime is nullable, so WITH VALUES is needed, or existing rows would get NULL. Once
        // the defaults are dropped, new rows must provide SpanId and TraceParent, while StartTime
        // may be omitted and stays NULL.
        commandExecutor.ExecuteNonQuery(@"-- Step 1: Add columns with default constraints to populate the new columns for existing rows
ALTER TABLE [Executions].[StepExecutionBase] ADD [SpanId] char(16) NOT NULL CONSTRAINT DF_StepExecutionBase_SpanId DEFAULT '0000000000000001';
ALTER TABLE [Executions].[StepExecutionBase] ADD [StartTime] datetimeoffset NULL CONSTRAINT DF_StepExecutionBase_StartTime DEFAULT '2025-09-10T00:00:00.0000000+00:00' WITH VALUES;
ALTER TABLE [Executions].[StepExecutionBase] ADD [TraceParent] char(55) NOT NULL CONSTRAINT DF_StepExecutionBase_TraceParent DEFAULT '00-00000000000000000000000000000001-0000000000000001-01';

-- Step 2: Remove the default constraints, requiring these values to be supplied for new rows
ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT DF_StepExecutionBase_SpanId;
ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT DF_StepExecutionBase_StartTime;
ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT DF_StepExecutionBase_TraceParent;");
    }
}
