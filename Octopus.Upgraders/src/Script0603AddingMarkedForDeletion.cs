/*
 * Adds a non-null MarkedForDeletion flag to Executions.ProcessExecutions. Its named default of 0
 * sets every existing execution to false, and the export set is unchanged.
 */
using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0603AddingMarkedForDeletion : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        //Used to do stuff when processing an export set
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[ProcessExecutions] ADD [MarkedForDeletion] bit NOT NULL CONSTRAINT DF_ProcessExecutions_MarkedForDeletion DEFAULT CAST(0 AS bit);");
    }
}
