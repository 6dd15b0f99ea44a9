/*
 * Adds a non-nullable IsPreRelease bit column to ProcessTemplateVersion with a named default of 0.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0496AddIsPreReleaseToProcessTemplateVersion : UpgradeScript
{
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Because of the DEFAULT, SQL Server fills every existing row with 0, so all earlier
        // versions read as not pre-release.
        commandExecutor.ExecuteNonQuery("""
                ALTER TABLE [dbo].[ProcessTemplateVersion] ADD [IsPreRelease] BIT NOT NULL CONSTRAINT DF_ProcessTemplateVersion_IsPreRelease DEFAULT CAST(0 AS bit);
            """);
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }
}
