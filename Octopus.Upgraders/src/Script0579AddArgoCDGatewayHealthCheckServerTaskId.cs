using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// This upgrade script is responsible for adding a new HealthCheckServerTaskId column to the ArgoCDGateway table.
    /// </summary>
    public class Script0579AddArgoCDGatewayHealthCheckServerTaskId : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        /// <summary>
        /// Adds the column as nullable so existing gateway rows need no value.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDGateway]
ADD [HealthCheckServerTaskId] NVARCHAR(50) NULL");
        }
    }
}
