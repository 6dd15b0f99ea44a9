/*
 * Replaces the stored membership rows of the teams-everyone team with a view that derives them
 * from the User table. It then points AllTeamMemberships at that view.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0507AddTeamReadModel : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // First, let's clean up the "everyone" records because we'll be replacing these
        // with the new read model implementation
        commandExecutor.ExecuteNonQuery(@"DELETE [m] FROM [dbo].[TeamMember] [m]
INNER JOIN [dbo].[Team] [t] ON [m].[TeamId] = [t].[Id]
WHERE [t].[Id] = N'teams-everyone';");

        // Every user is listed as a member of teams-everyone, and other teams come from
        // TeamMember. UNION ALL is enough because the first half excludes teams-everyone, so the
        // two halves never share that TeamId.
        commandExecutor.ExecuteNonQuery(@"CREATE VIEW [dbo].[TeamReadModelMember]
AS
    SELECT [m].[TeamId], [m].[UserId]
        FROM [dbo].[TeamMember] [m]
        WHERE [m].[TeamId] <> N'teams-everyone'
    UNION ALL
        SELECT
            N'teams-everyone' AS [TeamId],
            [u].[Id] AS [UserId]
        FROM [dbo].[User] [u];");

        // UNION rather than UNION ALL removes duplicate pairs, so a user who is both a direct
        // member and in a mapped external security group appears only once.
        commandExecutor.ExecuteNonQuery(@"ALTER VIEW [dbo].[AllTeamMemberships]
AS
SELECT  t.[TeamId], t.[UserId]
FROM    [dbo].[TeamReadModelMember] AS t

UNION

SELECT      t.[TeamId], p.[UserId]
FROM        [dbo].[TeamExternalSecurityGroup] AS t
INNER JOIN  [dbo].[UserExternalProviderSecurityGroup] AS sg ON t.[GroupId] = sg.[GroupId]
INNER JOIN  [dbo].[UserExternalProvider] AS p ON sg.[UserExternalProviderId] = p.[Id]");
    }
}
