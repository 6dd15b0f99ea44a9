/*
 * Renames the InsightsWorkspace table to InsightsReport, along with its primary key, space index
 * and unique constraint.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0345RenameToInsightsReport : UpgradeScript
    {
      public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
      {
        commandExecutor.ExecuteNonQuery(@"
                EXEC sp_rename 'InsightsWorkspace', 'InsightsReport'
                EXEC sp_rename 'PK_InsightsWorkspace_Id', 'PK_InsightsReport_Id'
                EXEC sp_rename 'InsightsReport.IX_InsightsWorkspace_SpaceId', 'IX_InsightsReport_SpaceId'
                EXEC sp_rename 'UQ_InsightsWorkspaceUniqueNamePerSpace', 'UQ_InsightsReportUniqueNamePerSpace'
");
      }

        public override void UpgradeExportSet(Upgraders.ExportSet.IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
    }
}
