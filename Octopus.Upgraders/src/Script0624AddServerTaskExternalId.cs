using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// Adds a nullable column, so existing tasks keep a null value.
/// </summary>
public class Script0624AddServerTaskExternalId : UpgradeScript
{
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ServerTask]
ADD [ExternalId] UNIQUEIDENTIFIER NULL;");
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // Nothing stored in tarball, if origin DB doesn't have column, restored DB won't need it
    }
}
