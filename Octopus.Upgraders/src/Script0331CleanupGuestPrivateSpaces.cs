/*
 * Deletes the private space owned by 'users-guest', if one exists, together with its rows in Team,
 * ScopedUserRole, Lifecycle, ProjectGroup, Feed, MachinePolicy and WorkerPool. The export set is
 * not touched.
 */
using System.Collections.Generic;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0331CleanupGuestPrivateSpaces : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // no changes to the export to make here. The post-restore should still process either way for the new format
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            string? guestPrivateSpaceId = null;

            // The callback runs once per matching row and keeps the first column as the space id,
            // so if several rows match, the last one read is used.
            commandExecutor.ExecuteReader($"SELECT * FROM [dbo].[Space] WHERE [PrivateSpaceOwner] = 'users-guest'", (reader) =>
            {
                guestPrivateSpaceId = reader[0].ToString();
            });

            // No reason to do anything since no guest private space exists
            if (guestPrivateSpaceId is null)
            {
                return;
            }

            // One parameter dictionary is reused for all eight deletes, so they all target the
            // same captured space id.
            var parameters = new Dictionary<string, object?> { { "@spaceId", guestPrivateSpaceId } };

            // The Space row goes first; the later deletes rely only on the captured id, not on
            // that row still existing.
            commandExecutor.ExecuteNonQuery(@"
DELETE FROM [dbo].[Space] 
WHERE [Id] = @spaceId", parameters);

            commandExecutor.ExecuteNonQuery(@"
DELETE FROM [dbo].[Team]
WHERE [SpaceId] = @spaceId", parameters);

            commandExecutor.ExecuteNonQuery(@"
DELETE FROM [dbo].[ScopedUserRole]
WHERE [SpaceId] = @spaceId", parameters);

            commandExecutor.ExecuteNonQuery(@"
DELETE FROM [dbo].[Lifecycle]
WHERE [SpaceId] = @spaceId", parameters);

            commandExecutor.ExecuteNonQuery(@"
DELETE FROM [dbo].[ProjectGroup]
WHERE [SpaceId] = @spaceId", parameters);

            commandExecutor.ExecuteNonQuery(@"
DELETE FROM [dbo].[Feed]
WHERE [SpaceId] = @spaceId", parameters);

            commandExecutor.ExecuteNonQuery(@"
DELETE FROM [dbo].[MachinePolicy]
WHERE [SpaceId] = @spaceId", parameters);

            commandExecutor.ExecuteNonQuery(@"
DELETE FROM [dbo].[WorkerPool]
WHERE [SpaceId] = @spaceId", parameters);
        }
    }
}
