/*
 * Adds a MachinePackageCache retention default with the Quantities strategy for the spaces in
 * dbo.Space, one new row per space, in a single INSERT ... SELECT. Export sets are left unchanged.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0581AddDefaultMachinePackageCachePolicies : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // There is no existence check, so each space gets a new row every time this runs. The
            // Id is the prefix plus the space Id, so Spaces-1 becomes
            // MachinePackageCacheRetentionDefault-Spaces-1. QuantityToKeep and RetentionUnit stay
            // NULL, while the package and version quantities and units are filled.
            commandExecutor.ExecuteNonQuery(@"
                INSERT INTO [dbo].[RetentionDefault]
                    (Id, SpaceId, RetentionType, Name, Strategy, QuantityToKeep, RetentionUnit, QuantityOfPackagesToKeep, QuantityOfVersionsToKeep, PackageUnit, VersionUnit, LastModified)
                SELECT
                       'MachinePackageCacheRetentionDefault-' + s.Id,
                       s.Id,
                       N'MachinePackageCache',
                       N'Default Machine Package Cache Retention Policy',
                       N'Quantities',
                       null,
                       null,
                       -1,
                       2,
                       'Items',
                       N'Items',
                       GETUTCDATE()
                FROM [dbo].[Space] as s
");
        }
    }
}
