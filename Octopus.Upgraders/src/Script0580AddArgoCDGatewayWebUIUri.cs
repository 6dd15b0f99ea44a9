using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// This upgrade script is responsible for adding a new WebUIUri column to the ArgoCDGateway table.
    /// </summary>
    public class Script0580AddArgoCDGatewayWebUIUri : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        /// <summary>
        /// The column is nullable, so existing gateways keep NULL until a URI is set.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ArgoCDGateway]
ADD [WebUIUri] NVARCHAR(512) NULL");
        }
    }
}
