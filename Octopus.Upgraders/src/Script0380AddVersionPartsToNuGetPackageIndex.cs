/*
 * Recreates IX_NuGetPackage_PackageId_SpaceId on NuGetPackage so that it also carries
 * VersionMajor, VersionMinor and VersionBuild.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0380AddVersionPartsToNuGetPackageIndex : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The index is dropped if present and rebuilt with the same keys, PackageId then SpaceId.
        // The included version parts let lookups by package and space read versions without going
        // to the table rows.
        commandExecutor.ExecuteNonQuery(@"
                DROP INDEX IF EXISTS [IX_NuGetPackage_PackageId_SpaceId] ON [dbo].[NuGetPackage]
                CREATE NONCLUSTERED INDEX [IX_NuGetPackage_PackageId_SpaceId] ON [dbo].[NuGetPackage]
                (
                    [PackageId] ASC,
                    [SpaceId] ASC
                ) INCLUDE([VersionMajor], [VersionMinor], [VersionBuild])
            ");
    }
}
