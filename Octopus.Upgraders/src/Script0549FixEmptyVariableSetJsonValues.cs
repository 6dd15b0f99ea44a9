/*
 * Replaces VariableSet rows whose JSON is exactly an empty string with a document holding an empty
 * Variables array.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0549FixEmptyVariableSetJsonValues : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // NULL JSON values are not matched, because NULL = '' is never true.
        var updateScript = @"UPDATE [dbo].[VariableSet]
SET [JSON] = '{""Variables"":[]}'
WHERE [JSON] = ''";
        commandExecutor.ExecuteNonQuery(updateScript);
    }
}
