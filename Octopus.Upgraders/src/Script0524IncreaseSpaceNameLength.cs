/*
 * Widens the Name and Slug columns of the Space table to nvarchar(50) not null, using two separate
 * ALTER statements, and leaves the export set unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0524IncreaseSpaceNameLength : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Any existing NULL in these columns would make the ALTER fail.
            commandExecutor.ExecuteNonQuery(
                @"    alter table [dbo].[Space]
    ALTER COLUMN [Name] nvarchar(50) not null");

            commandExecutor.ExecuteNonQuery(
                @"    alter table [dbo].[Space]
    ALTER COLUMN [Slug] nvarchar(50) not null");

        }
    }
}
