/*
 * Gives every machine policy whose MachineUpdatePolicy.KubernetesAgentUpdateBehavior is missing or
 * null the value Update, leaving existing values untouched. The ISJSON test limits the update to
 * rows holding valid JSON.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0444AddKubernetesAgentUpdateBehaviorToMachinePolicies : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"UPDATE [dbo].[MachinePolicy]
SET [JSON] = JSON_MODIFY([JSON], '$.MachineUpdatePolicy.KubernetesAgentUpdateBehavior', 'Update')
WHERE ISJSON([JSON]) > 0
    AND JSON_VALUE([JSON], '$.MachineUpdatePolicy.KubernetesAgentUpdateBehavior') IS NULL");
        }
    }
}
