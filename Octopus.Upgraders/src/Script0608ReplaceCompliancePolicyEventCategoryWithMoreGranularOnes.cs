/*
 * Splits the old CompliancePolicyEvaluated event category into two finer ones based on each
 * event's message text.
 */
using DbUp.Engine;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

internal class Script0608ReplaceCompliancePolicyEventCategoryWithMoreGranularOnes : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        
    }
    
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // A message containing 'is compliant with' becomes CompliancePolicyEvaluatedCompliant, and
        // every other row in the old category becomes
        // CompliancePolicyEvaluatedNonCompliantBlocked.
        commandExecutor.ExecuteNonQuery(@"UPDATE [Event] SET [Category] = IIF(CHARINDEX('is compliant with', [Message]) > 0, 'CompliancePolicyEvaluatedCompliant', 'CompliancePolicyEvaluatedNonCompliantBlocked')             
WHERE [Category] = 'CompliancePolicyEvaluated'");
    }
}
