/*
 * Gives project groups a Slug in both exported data and the database, using the shared
 * Script0330AddSlugs routines for the export path and the SQL path. Both paths get the same
 * reserved list and space field. The SQL path also adds a rule that each slug is unique within a
 * space.
 */
using System.Collections.Generic;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// Refer to Script0330AddSlugs
    /// </summary>
    [UpgradeScript]
    public class Script0575AddProjectGroupSlugs : UpgradeScript
    {
        /// <summary>
        /// Passed as the reserved slug list to both the export routine and the SQL routine.
        /// </summary>
        static readonly string[] ReservedSlugs = { "all" };

        private const string SlugColumnLength = "210";

        private const string ProjectGroupTable = "ProjectGroup";
        private const string SpaceTable = "Space";
        private const string SpaceIdField = "SpaceId";
        
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // Generate slugs for all project groups
            IEnumerable<IExportSetFile> exportSetFiles = exportSet.GetAll(ProjectGroupTable);
            // Uses the same ReservedSlugs and SpaceIdField as UpgradeSql, so slugs in exported
            // data and in the database are generated from the same inputs.
            Script0330AddSlugs.SetSlugsForExportSet(exportSet, exportSetFiles, ReservedSlugs, SpaceIdField);
        }

        /// <summary>
        /// The unique constraint must come after slug generation. SQL Server unique constraints
        /// treat NULLs as equal, so two project groups in one space that both still had a NULL Slug
        /// after the ALTER would block it.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Add Slug column to ProjectGroup table
            commandExecutor.ExecuteNonQuery("alter table [dbo].[ProjectGroup] add Slug nvarchar(210);");
            
            // Generate slugs for all existing ProjectGroup records
            Script0330AddSlugs.GenerateSlugs(ProjectGroupTable, SpaceTable, SpaceIdField, ReservedSlugs, commandExecutor, log);

            // Add constraint in SQL Server
            commandExecutor.ExecuteNonQuery($"alter table [dbo].[{ProjectGroupTable}] add constraint UQ_ProjectGroupSlugUniquePerSpace unique nonclustered ([{SpaceIdField}], [Slug]);");
        }
    }
}
