/*
 * Adds a non-null IsPreRelease flag to PlatformHub project template versions. The named default of
 * 0 fills every existing row with false, and the export set needs no change.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0601AddIsPreReleaseToProjectTemplateVersion : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE [PlatformHub].[ProjectTemplateVersion] ADD [IsPreRelease] BIT NOT NULL CONSTRAINT DF_ProjectTemplateVersion_IsPreRelease DEFAULT CAST(0 AS bit);
            ");
    }
}
