/*
 * Renames SourceInterruptionId on the interruption-creation execution table to
 * ExternalInterruptionId via sp_rename, which keeps the column's data; the export set is left
 * unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0622RenameExternalInterruptionId : UpgradeScript
{
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"EXEC sp_rename N'[Executions].[BaseInterruptionCreationExecution].[SourceInterruptionId]', N'ExternalInterruptionId', N'COLUMN';");
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }
}
