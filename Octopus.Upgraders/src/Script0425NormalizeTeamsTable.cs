/*
 * Normalises the Team table: Description moves from the JSON column into its own column,
 * pipe-separated MemberUserIds become TeamMember rows, and the JSON ExternalSecurityGroups array
 * becomes TeamExternalSecurityGroup rows. Each step is a separate batch, the new tables are filled
 * before their constraints are added, and the source columns are dropped only at the end.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0425NormalizeTeamsTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"
PRINT 'Normalisation - Team: Adding Description column to Team and creating TeamMember and TeamExternalSecurityGroup tables'
ALTER TABLE [dbo].[Team] ADD [Description] nvarchar(max) null;

CREATE TABLE [dbo].[TeamMember] (
    [TeamId] nvarchar(50) not null,
    [UserId] nvarchar(50) not null
);

CREATE TABLE [dbo].[TeamExternalSecurityGroup] (
    [Id] [bigint] IDENTITY(1,1) NOT NULL,
    [TeamId] nvarchar(50) not null,
    [GroupId] nvarchar(max) null,
    [DisplayName] nvarchar(max) null,
    [DisplayIdAndName] bit not null
);
");

        // Runs in a later batch than the ALTER, so the Description column exists when this UPDATE
        // is compiled; a team whose JSON lacks Description gets NULL.
        commandExecutor.ExecuteNonQuery(@"
PRINT 'Normalisation - Team: Moving Description from JSON to column'
UPDATE [dbo].[Team] SET [Description] = (SELECT [Description] FROM OPENJSON([JSON]) WITH ([Description] nvarchar(max) '$.Description'))
");

        // Example: 'Users-1|Users-2|Users-1|' yields two rows; DISTINCT drops the repeat, which
        // would break the unique constraint added later, and the WHERE drops the empty trailing
        // segment.
        commandExecutor.ExecuteNonQuery(@"
PRINT 'Normalisation - Team: Moving MemberUserIds to TeamMember table'
INSERT INTO [dbo].[TeamMember] ([TeamId], [UserId])
SELECT DISTINCT [Id], value FROM [dbo].[Team]
CROSS APPLY STRING_SPLIT([MemberUserIds], '|')
WHERE value <> ''
");

        // Each array element becomes one row and teams without the array add none.
        // DisplayIdAndName text 'true' converts to 1, while a missing or unconvertible value
        // becomes 0 to satisfy NOT NULL.
        commandExecutor.ExecuteNonQuery(@"
PRINT 'Normalisation - Team: Moving ExternalSecurityGroups to TeamExternalSecurityGroup table'
INSERT INTO [dbo].[TeamExternalSecurityGroup] ([TeamId], [GroupId], [DisplayName], [DisplayIdAndName])
SELECT [Id], [GroupId], [DisplayName], COALESCE(TRY_CONVERT(bit, [DisplayIdAndName]), 0) FROM [dbo].[Team]
CROSS APPLY OPENJSON([JSON], '$.ExternalSecurityGroups') WITH ([GroupId] nvarchar(max) '$.Id', [DisplayName] nvarchar(max) '$.DisplayName', [DisplayIdAndName] nvarchar(50) '$.DisplayIdAndName')
");

        commandExecutor.ExecuteNonQuery(@"
PRINT 'Normalisation - Team: Adding constraints to Team tables'
ALTER TABLE [dbo].[TeamMember] ADD CONSTRAINT UQ_TeamUserUnique UNIQUE ([TeamId], [UserId]);
ALTER TABLE [dbo].[TeamMember] ADD CONSTRAINT FK_TeamMember_Id FOREIGN KEY (TeamId) REFERENCES [dbo].[Team] ([Id]) ON DELETE CASCADE;
ALTER TABLE [dbo].[TeamExternalSecurityGroup] ADD CONSTRAINT PK_TeamExternalSecurityGroup_Id PRIMARY KEY CLUSTERED ([Id]);
ALTER TABLE [dbo].[TeamExternalSecurityGroup] ADD CONSTRAINT FK_TeamExternalSecurityGroup_Id FOREIGN KEY (TeamId) REFERENCES [dbo].[Team] ([Id]) ON DELETE CASCADE;
");

        // Runs last because every earlier step reads JSON or MemberUserIds.
        commandExecutor.ExecuteNonQuery(@"
PRINT 'Normalisation - Team: Dropping JSON and MemberUserIds columns'
ALTER TABLE [dbo].[Team] DROP COLUMN [JSON]
ALTER TABLE [dbo].[Team] DROP COLUMN [MemberUserIds]
");
    }
}
