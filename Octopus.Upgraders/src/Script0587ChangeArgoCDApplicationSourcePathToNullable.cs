/*
 * Allows ArgoCDApplicationSource.Path to hold NULL while keeping its nvarchar(500) length.
 * Existing values are kept, and the export set is left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0587ChangeArgoCDApplicationSourcePathToNullable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDApplicationSource]
ALTER COLUMN [Path] NVARCHAR(500) NULL");
    }
}
