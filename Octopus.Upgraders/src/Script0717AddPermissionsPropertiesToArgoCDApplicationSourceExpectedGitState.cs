/*
 * Adds nullable ProjectId, EnvironmentId and TenantId columns, each nvarchar(50), to
 * ArgoCDApplicationSourceGitState, so existing rows get NULL in all three; the export set is left
 * unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0717AddPermissionsPropertiesToArgoCDApplicationSourceExpectedGitState : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ArgoCDApplicationSourceGitState] ADD [ProjectId] [nvarchar](50)");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ArgoCDApplicationSourceGitState] ADD [EnvironmentId] [nvarchar](50)");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ArgoCDApplicationSourceGitState] ADD [TenantId] [nvarchar](50)");
    }
}
