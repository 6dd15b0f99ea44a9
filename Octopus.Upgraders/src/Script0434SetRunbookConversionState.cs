/*
 * For each project whose JSON persistence type is VersionControlled, sets
 * PersistenceSettings.ConversionState.RunbooksAreInGit to false; other projects are left as they
 * are.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0434SetRunbookConversionState : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // CAST(0 AS BIT) makes JSON_MODIFY write the JSON boolean false instead of the number 0.
        commandExecutor.ExecuteNonQuery(@"
UPDATE [dbo].[Project]
SET JSON = JSON_MODIFY(JSON, '$.PersistenceSettings.ConversionState.RunbooksAreInGit', CAST(0 as BIT))
WHERE JSON_VALUE([Json], '$.PersistenceSettings.Type') = 'VersionControlled'");
    }
}
