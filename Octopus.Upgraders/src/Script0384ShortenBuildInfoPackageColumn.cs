/*
 * Shortens BuildInformation.PackageId to nvarchar(450) NOT NULL, then rebuilds the per-space index
 * and uniqueness rule that use that column.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0384ShortenBuildInfoPackageColumn : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The constraint and index are dropped first because SQL Server blocks altering a column
        // they cover. The ALTER fails if any PackageId is longer than 450 characters. Re-adding
        // the constraint keeps each combination of SpaceId, PackageId and Version unique.
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [dbo].[BuildInformation] DROP CONSTRAINT IF EXISTS [UQ_BuildInformationPackageIdAndVersionUniquePerSpace]
DROP INDEX IF EXISTS [IX_BuildInformationPackageIdPerSpace] ON [dbo].[BuildInformation]
ALTER TABLE [dbo].[BuildInformation] ALTER COLUMN PackageId nvarchar(450) NOT NULL
CREATE NONCLUSTERED INDEX [IX_BuildInformationPackageIdPerSpace] ON [dbo].[BuildInformation] ([SpaceId], [PackageId])
ALTER TABLE [dbo].[BuildInformation] ADD CONSTRAINT [UQ_BuildInformationPackageIdAndVersionUniquePerSpace] UNIQUE([SpaceId], [PackageId], [Version])
");
    }
}
