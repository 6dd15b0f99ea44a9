/*
 * Runs three steps in order: it adds a nullable Slug column, fills it through the shared generator
 * from Script0330AddSlugs, and only then enforces uniqueness per space.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// Adds Slug column to Worker table and generates slugs that are unique within each space
/// </summary>
public class Script0373AddWorkerSlugs : UpgradeScript
{
    /// <summary>
    /// This is a string because it is pasted into the interpolated ALTER TABLE statement.
    /// </summary>
    const string SlugColumnLength = "210";
    const string WorkerTable = "Worker";
    const string SpaceTable = "Space";
    const string SpaceIdField = "SpaceId";

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery($"alter table [dbo].[Worker] add Slug nvarchar({SlugColumnLength});");
        Script0330AddSlugs.GenerateSlugs(WorkerTable, SpaceTable, SpaceIdField, Array.Empty<string>(), commandExecutor, log);
        // The constraint comes after slug generation. Before that, the new column is NULL on every
        // existing row, and SQL Server's unique constraint allows only one NULL per SpaceId.
        commandExecutor.ExecuteNonQuery($"alter table [dbo].[Worker] add constraint UQ_WorkerSlugUnique unique nonclustered ([SpaceId], [Slug]);");
    }
}
