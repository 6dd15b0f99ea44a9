/*
 * Replaces the surrogate Id primary key of ArgoCDApplicationSource with a clustered key on
 * (ArgoCDApplicationId, Index). It then drops the Id, LastModified and DataVersion columns.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0627DropArgoCDApplicationSourceId : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // The old key must go first, because a column used by a primary key cannot be dropped.
            // The new key needs Index to be NOT NULL and unique per application.
            // Script0625AddIndexToArgoCDApplicationSource sets it up that way.
            commandExecutor.ExecuteNonQuery(
                @"ALTER TABLE [dbo].[ArgoCDApplicationSource] DROP CONSTRAINT [PK_ArgoCDApplicationSource_Id]");
            commandExecutor.ExecuteNonQuery(
                @"ALTER TABLE [dbo].[ArgoCDApplicationSource]
ADD CONSTRAINT PK_ArgoCDApplicationSource_ArgoCDApplicationId_Index PRIMARY KEY CLUSTERED ([ArgoCDApplicationId], [Index]);");
            commandExecutor.ExecuteNonQuery(
                @"ALTER TABLE [dbo].[ArgoCDApplicationSource]
DROP COLUMN [Id];");
            commandExecutor.ExecuteNonQuery(
                @"ALTER TABLE [dbo].[ArgoCDApplicationSource]
DROP COLUMN [LastModified];");
            commandExecutor.ExecuteNonQuery(
                @"ALTER TABLE [dbo].[ArgoCDApplicationSource]
DROP COLUMN [DataVersion];");
        }
    }
}
