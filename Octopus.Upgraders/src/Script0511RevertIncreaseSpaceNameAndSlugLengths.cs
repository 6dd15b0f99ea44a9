/*
 * Both upgrade steps have empty bodies, so running this script changes neither the export set nor
 * the database.
 */
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0511RevertIncreaseSpaceNameAndSlugLengths : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log) { }
}
