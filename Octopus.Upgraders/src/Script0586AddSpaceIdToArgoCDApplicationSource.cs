/*
 * Adds a required SpaceId column to ArgoCDApplicationSource, copying each value from the owning
 * ArgoCDApplication row.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0586AddSpaceIdToArgoCDApplicationSource : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDApplicationSource]
ADD [SpaceId] NVARCHAR(50) NULL");

            // The inner join fills only sources whose ArgoCDApplicationId matches an application.
            // The NOT NULL change that follows therefore needs every source to have a matching
            // application.
            commandExecutor.ExecuteNonQuery(@"UPDATE src
SET src.[SpaceId] = app.[SpaceId]
FROM [dbo].[ArgoCDApplicationSource] src
INNER JOIN [dbo].ArgoCDApplication app ON src.[ArgoCDApplicationId] = app.[Id]");

            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDApplicationSource]
ALTER COLUMN [SpaceId] NVARCHAR(50) NOT NULL");
        }
    }
}
