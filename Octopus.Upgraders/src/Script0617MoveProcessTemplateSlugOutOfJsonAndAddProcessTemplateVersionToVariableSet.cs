/*
 * Adds nullable slug and version columns to VariableSet with a composite index over slug, version
 * and space, then copies each process-template project variable set's slug out of its JSON
 * document into the new column; export sets need no change.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0617MoveProcessTemplateSlugOutOfJsonAndAddProcessTemplateVersionToVariableSet : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // No export set migration is required.
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        var addColumnsSql = @"ALTER TABLE [dbo].[VariableSet] ADD
    [ProcessTemplateSlug] NVARCHAR(255) NULL,
    [ProcessTemplateVersion] NVARCHAR(255) NULL;
    
CREATE NONCLUSTERED INDEX [IX_VariableSet_ProcessTemplateSlug_ProcessTemplateVersion_SpaceId] ON [dbo].[VariableSet]
(
    [ProcessTemplateSlug] ASC,
    [ProcessTemplateVersion] DESC,
	[SpaceId] ASC
)";

        // The columns must exist before the UPDATE below can name them, so this command runs first
        // as its own batch.
        commandExecutor.ExecuteNonQuery(addColumnsSql);

        // OPENJSON with a WITH clause reads the ProcessTemplateSlug property from each row's JSON,
        // and a row whose JSON lacks it gets NULL; ProcessTemplateVersion is left NULL here.
        var updateProcTemplateSlugFromJsonSql = @"
                UPDATE [dbo].[VariableSet] SET [ProcessTemplateSlug] = (SELECT [ProcessTemplateSlug] FROM OPENJSON([JSON]) WITH ([ProcessTemplateSlug] nvarchar(max) '$.ProcessTemplateSlug'))
                WHERE [OwnerType] = 'ProcTemplateProject'
            ";

        commandExecutor.ExecuteNonQuery(updateProcTemplateSlugFromJsonSql);
    }
}
