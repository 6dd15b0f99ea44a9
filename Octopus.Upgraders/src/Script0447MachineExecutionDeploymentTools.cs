using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// Replaces DeploymentTools with an empty DeploymentToolIds array in every MachineExecution
    /// document, since the filter is null.
    /// </summary>
    class Script0447MachineExecutionDeploymentTools : SimpleJsonColumnUpgraderScript
    {
        protected override string TableName => "MachineExecution";
        protected override string JsonColumnName => "CalamariExecutionParameters";
        protected override string? FilterTerm => null;

        protected override void UpgradeDocument(JObject json, string documentId)
        {
            json.Remove("DeploymentTools");
            // Backfilling with an empty list.
            // The subsequent Tentacle upgrade changes how we construct this JSON, we don't care about old values
            json.Add("DeploymentToolIds", new JArray());
        }
    }
}
