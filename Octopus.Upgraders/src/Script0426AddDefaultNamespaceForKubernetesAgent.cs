/*
 * Gives every KubernetesTentacle machine's JSON an Endpoint.DefaultNamespace key holding JSON
 * null, in two steps.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0426AddDefaultNamespaceForKubernetesAgent : UpgradeScript
    {
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Lax mode creates the key with an empty string, so the strict-mode path below exists.
            commandExecutor.ExecuteNonQuery(@"UPDATE [dbo].[Machine]
SET [JSON] = JSON_MODIFY([JSON], '$.Endpoint.DefaultNamespace', '')
WHERE DeploymentTargetType = 'KubernetesTentacle'");

            // In strict mode a NULL value is stored as JSON null instead of deleting the key, as
            // lax mode would; strict mode also errors when the path is missing.
            commandExecutor.ExecuteNonQuery(@"UPDATE [dbo].[Machine]
SET [JSON] = JSON_MODIFY([JSON], 'strict $.Endpoint.DefaultNamespace', NULL)
WHERE DeploymentTargetType = 'KubernetesTentacle'");
        }

        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
    }
}
