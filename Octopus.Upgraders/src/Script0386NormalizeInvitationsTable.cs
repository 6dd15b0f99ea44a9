/*
 * Moves invitations out of a JSON-backed table into normalized columns plus a separate team link
 * table. The old table is renamed aside, the new Invitation and InvitationAddTeam tables are
 * created, and each old row is read and its JSON parsed. Each parsed row is inserted into the new
 * tables, and the old table is dropped last. The steps must run in this order: the rename frees
 * the name Invitation, and the old table has to survive until the reader has finished with it.
 */
using System;
using System.Data;
using DbUp.Engine.Output;
using Newtonsoft.Json;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    class Script0386NormalizeInvitationsTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        /// <summary>
        /// The primary key constraint on the renamed table is dropped because constraint names must
        /// be unique within a schema. The new table re-creates PK_Invitation_Id under that same
        /// name.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Rename the current table to become the old table
            commandExecutor.ExecuteNonQuery(@"
EXEC sp_rename 'dbo.Invitation', 'Invitation_Old'

ALTER TABLE [dbo].[Invitation_Old] DROP CONSTRAINT IF EXISTS PK_Invitation_Id
");
            // Create a new table for Invitation with the correct data
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[Invitation] (
    [Id] nvarchar(50) not null,
    [SpaceId] nvarchar(50) null,
    [InvitationCode] nvarchar(200) not null,
    [Expires] datetimeoffset(7) not null,
    [InvitedUserId] nvarchar(50) null
);

ALTER TABLE [dbo].[Invitation] ADD CONSTRAINT PK_Invitation_Id PRIMARY KEY CLUSTERED (Id);

ALTER TABLE [dbo].[Invitation] ADD CONSTRAINT [UQ_InvitationCodeUnique] UNIQUE([InvitationCode]);
");
            // Create the table to hold teams
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[InvitationAddTeam] (
    [InvitationId] nvarchar(50) not null,
    [TeamId] nvarchar(50) not null
);

ALTER TABLE [dbo].[InvitationAddTeam] ADD CONSTRAINT FK_InvitationAddTeam_Id FOREIGN KEY (InvitationId) REFERENCES [dbo].[Invitation] ([Id]) ON DELETE CASCADE;
-- Note we could also FK TeamId to the Team table, but we deliberately choose not to here.
");
            // Migrate the data itself
            commandExecutor.ExecuteReader("SELECT [Id],[SpaceId],[InvitationCode],[JSON] FROM [dbo].[Invitation_Old]", record =>
            {
                var id = record.GetString(0);

                // Rows with an empty or whitespace Id are skipped completely. Neither new table
                // receives anything for them.
                if (string.IsNullOrWhiteSpace(id))
                    return;

                // Column 3 is the old JSON text. If it deserializes to null, every property read
                // through the null-conditional falls back to its default below.
                var propertiesFromJson = JsonConvert.DeserializeObject<PropertiesFromJson>(record.GetString(3));
                // The new Expires column is NOT NULL, so a missing expiry becomes the Unix epoch,
                // 1970-01-01 00:00 +00:00.
                var expires = propertiesFromJson?.Expires ?? DateTimeOffset.UnixEpoch;
                
                // SpaceId and InvitedUserId are written as DBNull when absent. The cast to object
                // lets the ?? operator combine a string with DBNull.Value.
                commandExecutor.ExecuteNonQuery(@"
INSERT INTO [dbo].[Invitation] ([Id], [SpaceId], [InvitationCode], [Expires], [InvitedUserId]) 
VALUES (@Id, @SpaceId, @InvitationCode, @Expires, @InvitedUserId)",
                    new Dictionary<string, object>()
                    {
                        ["@Id"] = id,
                        ["@SpaceId"] = record.IsDBNull(1) ? DBNull.Value : record.GetString(1),
                        ["@InvitationCode"] = record.GetString(2),
                        ["@Expires"] = expires,
                        ["@InvitedUserId"] = propertiesFromJson?.InvitedUserId ?? (object)DBNull.Value
                    });

                // An invitation whose JSON has no AddToTeamIds gets no InvitationAddTeam rows.
                var teams = propertiesFromJson?.AddToTeamIds;
                if (teams is null)
                    return;
                
                // Each array entry becomes its own row. InvitationAddTeam has no unique key, so a
                // team id that appears twice produces two rows.
                foreach (var teamId in teams)
                    commandExecutor.ExecuteNonQuery(
                        "INSERT INTO [dbo].[InvitationAddTeam] ([InvitationId], [TeamId]) VALUES (@InvitationId, @TeamId)",
                        new Dictionary<string, object>()
                        {
                            ["@InvitationId"] = id,
                            ["@TeamId"] = teamId
                        });
            });

            // Clean up by removing the original table
            commandExecutor.ExecuteNonQuery("DROP TABLE IF EXISTS [dbo].[Invitation_Old]");
        }

        /// <summary>
        /// All three members are nullable, so JSON that lacks any of them still deserializes. Other
        /// JSON properties are ignored by Json.NET's default settings.
        /// </summary>
        record PropertiesFromJson(string[]? AddToTeamIds, string? InvitedUserId, DateTimeOffset? Expires);
    }
}
