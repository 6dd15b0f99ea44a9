/*
 * Adds SpanId and TraceId tracing columns to ProcessExecutions as NOT NULL, filling existing rows
 * from temporary default constraints.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0596AddTracingPropertiesToProcessExecution : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // SQL Server only accepts a NOT NULL column on a table with rows if a default supplies the
        // value. Dropping the defaults afterwards means every later insert must give SpanId and
        // TraceId explicitly, or it fails the NOT NULL check.
        commandExecutor.ExecuteNonQuery(@"-- Step 1: Add columns with default constraints to populate the new columns for existing rows
ALTER TABLE [Executions].[ProcessExecutions] ADD [SpanId] char(16) NOT NULL CONSTRAINT DF_ProcessExecutions_SpanId DEFAULT N'0000000000000001';
ALTER TABLE [Executions].[ProcessExecutions] ADD [TraceId] char(32) NOT NULL CONSTRAINT DF_ProcessExecutions_TraceId DEFAULT N'00000000000000000000000000000001';

-- Step 2: Remove the default constraints, requiring these values to be supplied for new rows
ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT DF_ProcessExecutions_SpanId;
ALTER TABLE [Executions].[ProcessExecutions] DROP CONSTRAINT DF_ProcessExecutions_TraceId;");
    }
}
