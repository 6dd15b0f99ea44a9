/*
 * Reverts the Space table changes made for private spaces.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0341RevertPrivateSpacesTableChanges : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Each private space is renamed to its own Id before the column is narrowed and the
            // unique constraint is added, so those rows carry their Id values through both steps.
            commandExecutor.ExecuteNonQuery($"UPDATE [dbo].[Space] SET [Name] = [Id] WHERE [IsPrivate] = 1");
            
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [dbo].[Space] 
ALTER COLUMN [Name] nvarchar(20) NOT NULL
");
            // After this constraint is added, creating a second space with an existing name fails.
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[Space]\nADD CONSTRAINT [UQ_SpaceNameUnique] UNIQUE([Name])");
        }
    }
}
