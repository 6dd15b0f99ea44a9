/*
 * Adds a required TeamType to Team by adding the column nullable, filling every row, then making
 * it NOT NULL.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0539AddTeamTypeDiscriminator : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[Team] ADD [TeamType] nvarchar(50)");
            // Only the row with Id teams-everyone gets Everyone; every other row gets
            // Configurable, so no NULL remains for the NOT NULL step.
            commandExecutor.ExecuteNonQuery(@"UPDATE [t]
SET [TeamType] = IIF([t].[Id] = N'teams-everyone', N'Everyone', N'Configurable')
FROM [dbo].[Team] AS [t] ");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[Team] ALTER COLUMN [TeamType] nvarchar(50) NOT NULL");
        }
    }
}
