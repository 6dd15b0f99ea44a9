/*
 * Changes TeamExternalSecurityGroup.GroupId to a nullable nvarchar(max) column, so a row may hold
 * no group id; existing values keep their content and export sets are untouched.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0428SetGroupIdToNull : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[TeamExternalSecurityGroup] ALTER COLUMN GroupId [nvarchar](max) NULL");
    }
}
