using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0624MaintainCancellationAfterUpgrade : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // Nothing stored in tarball. If tasks cancelled after the upgrade is applied should be stopped, the user can cancel them again
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // A completion event whose body carries "IsCancelled":true is rewritten as a cancellation
        // event, so the cancellation is still applied after the upgrade. The body is cast so that
        // LIKE can be used on it.
        commandExecutor.ExecuteNonQuery(@$"update NSB.ExecutionsEndpoint set Headers = replace(Headers, 'ServerTaskCompletedEvent', 'ServerTaskCancelledServiceBusEvent') where Headers like '%ServerTaskCompletedEvent%' and cast([body] as varchar(max)) like '%""IsCancelled"":true%'");
    }
}
