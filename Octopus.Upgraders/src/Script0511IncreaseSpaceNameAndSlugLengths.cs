/*
 * Both upgrade steps are empty, so this script leaves the database and the export set as they
 * were.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0511IncreaseSpaceNameAndSlugLengths : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    { }
}
