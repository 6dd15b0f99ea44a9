/*
 * Re-creates the foreign keys from TeamExternalSecurityGroup and TeamMember to Team without an ON
 * DELETE clause, so SQL Server's default NO ACTION applies and deleting a team that still has rows
 * in either table fails.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0601DropTeamCascadeDeletes : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Each key is dropped before it is re-added under the same name, and WITH CHECK validates
        // existing rows against Team.
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[TeamExternalSecurityGroup] DROP CONSTRAINT [FK_TeamExternalSecurityGroup_Id]
ALTER TABLE [dbo].[TeamExternalSecurityGroup] WITH CHECK ADD CONSTRAINT [FK_TeamExternalSecurityGroup_Id] FOREIGN KEY([TeamId]) REFERENCES [dbo].[Team] ([Id])

ALTER TABLE [dbo].[TeamMember] DROP CONSTRAINT [FK_TeamMember_Id]
ALTER TABLE [dbo].[TeamMember] WITH CHECK ADD CONSTRAINT [FK_TeamMember_Id] FOREIGN KEY([TeamId]) REFERENCES [dbo].[Team] ([Id])");
    }
}
