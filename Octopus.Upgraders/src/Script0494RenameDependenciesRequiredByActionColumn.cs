/*
 * Renames the DependenciesRequiredByAction column of Executions.StepExecutionBase to
 * DependenciesRequiredByActionBeforeLeasing with sp_rename, keeping its data.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0494RenameDependenciesRequiredByActionColumn : UpgradeScript
{
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {

        // N'COLUMN' tells sp_rename that the first argument names a column within the table.
        commandExecutor.ExecuteNonQuery(@"
EXEC sp_rename N'[Executions].[StepExecutionBase].[DependenciesRequiredByAction]', N'DependenciesRequiredByActionBeforeLeasing', N'COLUMN';
                ");
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }
}
