/*
 * Adds a Slug column to Runbook and fills it, in both the export set and the database, by calling
 * the shared helpers on Script0330AddSlugs with the runbook table and its ProjectId parent field.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// Adds slugs to runbooks, reusing the slug generation of the base upgrader script.
    /// 
    /// <see cref="Script0330AddSlugs"/>
    /// </summary>
    public class Script0341AddRunbookSlugs : UpgradeScript
    {
        /// <summary>
        /// This is inserted as text into the column type, which gives nvarchar(210).
        /// </summary>
        private const string SlugColumnLength = "210";
        private const string ProjectIdField = "ProjectId";
        private const string ProjectTable = "Project";
        private const string RunbookTable = "Runbook";
        
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // Every runbook file in the export set is passed to the shared helper, together with
            // an empty array for its extra list argument.
            var runbookExportSetFiles = exportSet.GetAll(RunbookTable);
            Script0330AddSlugs.SetSlugsForExportSet(
                exportSet,
                runbookExportSetFiles,
                Array.Empty<string>(),
                ProjectIdField);
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The column is added without NOT NULL so that existing rows can take it before any
            // slugs are generated.
            commandExecutor.ExecuteNonQuery($"alter table [dbo].[Runbook] add Slug nvarchar({SlugColumnLength});");
            Script0330AddSlugs.GenerateSlugs(RunbookTable, ProjectTable, ProjectIdField, Array.Empty<string>(), commandExecutor, log);
            // The uniqueness constraint is added only after the generator has filled the column.
            // It allows a slug once per project within a space.
            commandExecutor.ExecuteNonQuery($"alter table [dbo].[Runbook] add constraint UQ_RunbookSlugUnique unique nonclustered ([SpaceId], [ProjectId], [Slug]);");
        }
    }
}
