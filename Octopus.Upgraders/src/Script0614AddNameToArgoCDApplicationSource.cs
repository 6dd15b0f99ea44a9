/*
 * Adds a nullable Name column of up to 50 characters to ArgoCDApplicationSource; existing rows get
 * NULL.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0614AddNameToArgoCDApplicationSource : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(
        IDbCommandExecutor commandExecutor,
        IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDApplicationSource]
ADD [Name] NVARCHAR(50) NULL");
    }
}
