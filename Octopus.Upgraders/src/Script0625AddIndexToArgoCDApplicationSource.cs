/*
 * Adds a zero-based Index column to ArgoCDApplicationSource that numbers each application's
 * sources, and fills it in. The column is first added as nullable so existing rows can take it.
 * Every row is then read into memory, grouped by application, ordered by Id and numbered with one
 * UPDATE per row. Finally the column is made NOT NULL. Export sets are left untouched.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0625AddIndexToArgoCDApplicationSource : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(
                @"ALTER TABLE [dbo].[ArgoCDApplicationSource]
ADD [Index] int NULL");

            // Must sit between the two ALTERs, because making the column NOT NULL while any row
            // still holds NULL fails.
            PopulateIndex(commandExecutor);

            commandExecutor.ExecuteNonQuery(
                @"ALTER TABLE [dbo].[ArgoCDApplicationSource]
ALTER COLUMN [Index] int NOT NULL");
        }

        private static void PopulateIndex(IDbCommandExecutor commandExecutor)
        {
            // Every row is read into this list before any UPDATE is issued, so reading and
            // updating never overlap on the executor.
            var sources = new List<ApplicationSource>();
            commandExecutor.ExecuteReader(
                @"SELECT [ArgoCDApplicationId], [Id] FROM [dbo].[ArgoCDApplicationSource]",
                r =>
                {
                    while (r.Read())
                    {
                        var applicationId = r.GetString(0);
                        var id = r.GetGuid(1);
                        sources.Add(new ApplicationSource(applicationId, id));
                    }
                },
                new Dictionary<string, object>(),
                CommandType.Text);

            // Each application id forms its own group, so numbering restarts at 0 for every
            // application.
            foreach (var applicationSources in sources.GroupBy(s => s.ApplicationId))
            {
                PopulateIndexForApplication(commandExecutor, applicationSources);
            }
        }

        private static void PopulateIndexForApplication(
            IDbCommandExecutor commandExecutor,
            IGrouping<string, ApplicationSource> applicationSources)
        {
            // Sorting by Id gives a fixed order. For example, three sources whose ids sort as A <
            // B < C get Index 0, 1 and 2.
            var sources = applicationSources.OrderBy(a => a.Id).ToList();
            for (var i = 0; i < sources.Count; i++)
            {
                var source = sources[i];
                commandExecutor.ExecuteNonQuery(
                    @"UPDATE [dbo].[ArgoCDApplicationSource] SET [Index] = @sourceIndex WHERE [Id] = @sourceId",
                    new Dictionary<string, object>
                    {
                        { "sourceIndex", i },
                        { "sourceId", source.Id }
                    }
                );
            }
        }

        /// <summary>
        /// Holds only the two columns needed to group and target each row.
        /// </summary>
        record ApplicationSource(string ApplicationId, Guid Id);
    }
}
