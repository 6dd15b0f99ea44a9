/*
 * Removes one detector name from the comma-separated DetectedAnomalies lists in
 * DetectedServerTaskAnomaly, then deletes rows that held nothing else; export sets are left
 * unchanged.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0531DropAnomaliesThatDontApplyToV2 : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // The two replaces cover the name after a comma (middle or last) and before a comma
            // (first); e.g. 'A,X,B' becomes 'A,B' and 'X,A' becomes 'A'.
            commandExecutor.ExecuteNonQuery(
                @"UPDATE [DetectedServerTaskAnomaly]
SET DetectedAnomalies = replace(DetectedAnomalies, ',ServerTaskExecutionDurationVariabilityAnomalyDetector', '');");
            commandExecutor.ExecuteNonQuery(
                @"UPDATE [DetectedServerTaskAnomaly]
SET DetectedAnomalies = replace(DetectedAnomalies, 'ServerTaskExecutionDurationVariabilityAnomalyDetector,', '');");
            // A row holding only that name matches neither replace, so it is deleted here.
            commandExecutor.ExecuteNonQuery(
                @"DELETE from [DetectedServerTaskAnomaly]
where DetectedAnomalies = 'ServerTaskExecutionDurationVariabilityAnomalyDetector'");
        }
    }
}
