/*
 * Moves each project's library variable set list from a pipe-delimited string on Project into the
 * ProjectLibraryVariableSet join table. It creates the table and inserts one row per listed id.
 * Rows whose set no longer exists are deleted, then foreign keys to both parents are added and the
 * old column is dropped. Counts are logged along the way.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0629AddProjectLibraryVariableSetTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // Step 1: Create new table
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[ProjectLibraryVariableSet] (
    [ProjectId]              NVARCHAR (50)  NOT NULL,
    [LibraryVariableSetId]   NVARCHAR (50)  NOT NULL,
    CONSTRAINT [PK_ProjectLibraryVariableSet] PRIMARY KEY CLUSTERED ([ProjectId], [LibraryVariableSetId])
)");

            // Step 2: Migrate existing data from pipe-delimited string
            var projects = commandExecutor.Stream("SELECT [Id], [IncludedLibraryVariableSetIds] FROM [dbo].[Project] WHERE [IncludedLibraryVariableSetIds] IS NOT NULL AND [IncludedLibraryVariableSetIds] != ''",
                r => new ProjectRecord(r.GetString(0), SplitPipeDelimitedIds(r.GetString(1)))).ToList();

            log.LogInformation($"Migrating {projects.Count} projects with library variable sets");

            var totalMigrated = 0;
            foreach (var project in projects)
            {
                foreach (var libraryVariableSetId in project.LibraryVariableSetIds)
                {
                    // Each non-blank id becomes one row, and totalMigrated counts the rows
                    // actually inserted.
                    if (!string.IsNullOrWhiteSpace(libraryVariableSetId))
                    {
                        commandExecutor.ExecuteNonQuery("INSERT INTO [dbo].[ProjectLibraryVariableSet] ([ProjectId], [LibraryVariableSetId]) VALUES (@projectId, @libraryVariableSetId)",
                            new Dictionary<string, object>
                            {
                                { "projectId", project.Id },
                                { "libraryVariableSetId", libraryVariableSetId }
                            });
                        totalMigrated++;
                    }
                }
            }

            log.LogInformation($"Migrated {totalMigrated} project library variable sets");

            // Step 3: Check for orphaned references before adding FKs
            var orphanCount = commandExecutor.Stream("SELECT COUNT(*) FROM [dbo].[ProjectLibraryVariableSet] plvs\n                      WHERE NOT EXISTS (SELECT 1 FROM [dbo].[LibraryVariableSet] WHERE [Id] = plvs.LibraryVariableSetId)",
                r => r.GetInt32(0)).Single();

            if (orphanCount > 0)
            {
                log.LogWarning($"Found {orphanCount} orphaned library variable set references");
                // Orphans must be removed before step 4, because adding a foreign key checks
                // existing rows and fails on any that don't match.
                commandExecutor.ExecuteNonQuery(@"
                    DELETE FROM [dbo].[ProjectLibraryVariableSet]
                    WHERE NOT EXISTS (
                        SELECT 1 FROM [dbo].[LibraryVariableSet]
                        WHERE [Id] = [LibraryVariableSetId]
                    )");
                log.LogWarning($"Deleted {orphanCount} orphaned references");
            }

            // Step 4: Add foreign keys
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [dbo].[ProjectLibraryVariableSet]
ADD CONSTRAINT [FK_ProjectLibraryVariableSet_ProjectId]
    FOREIGN KEY ([ProjectId]) REFERENCES [dbo].[Project] ([Id])");

            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [dbo].[ProjectLibraryVariableSet]
ADD CONSTRAINT [FK_ProjectLibraryVariableSet_LibraryVariableSetId]
    FOREIGN KEY ([LibraryVariableSetId]) REFERENCES [dbo].[LibraryVariableSet] ([Id])");

            // Step 5: Drop old column
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[Project] DROP COLUMN [IncludedLibraryVariableSetIds]");

            log.LogInformation("Dropped IncludedLibraryVariableSetIds column from Project table");
        }

        /// <summary>
        /// Splits on '|' and drops blank or whitespace-only pieces. For example, "LVS-1||LVS-2"
        /// splits into "LVS-1", "" and "LVS-2", and the result is the two ids.
        /// </summary>
        private static string[] SplitPipeDelimitedIds(string value)
        {
            return value
                .Split('|')
                .Where(item => !string.IsNullOrWhiteSpace(item))
                .ToArray();
        }

        /// <summary>
        /// Holds a project's id and its already-split set ids.
        /// </summary>
        record ProjectRecord(string Id, string[] LibraryVariableSetIds);
    }
}
