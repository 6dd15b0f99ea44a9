using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0604FixMissingServerTaskCompleteTimeFromCancellingExecutionsDuringMigrations: UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        //Used to do stuff when processing an export set
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // This was requested that if we missed a null complete time in the future to fill like this
        commandExecutor.ExecuteNonQuery(
@"update [dbo].ServerTask set CompletedTime = LastModified
where LastModified > dateadd(day, -30, getdate())
  and CompletedTime is null
  and State = 'Canceled'");
    }
}
