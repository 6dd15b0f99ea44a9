using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// Adds a nullable column, so rows that already exist need no value.
/// </summary>
public class Script0621AddInterruptionExternalId : UpgradeScript
{
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[Interruption]
ADD [ExternalId] NVARCHAR(50) NULL");
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // Nothing stored in tarball, if origin DB doesn't have column, restored DB won't need it
    }
}
