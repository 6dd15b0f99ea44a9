using System.Collections.Generic;
using System.Linq;
using DbUp.Engine.Output;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0400ConsolidateRpcRetryHealthCheckSettings : UpgradeScript
{
    record Record(string Id, JObject JSON);

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        var machinePolicies = commandExecutor.Stream("SELECT [Id],[JSON] FROM [dbo].[MachinePolicy]", record => new Record(((string)record["Id"]), ((string)record["JSON"]).ParseJson())).ToList();

        foreach (var machinePolicy in machinePolicies)
        {
            // A policy without this object has no settings to consolidate and is left as it is.
            var mrcrp = machinePolicy.JSON["MachineRpcCallRetryPolicy"];
            if (mrcrp == null)
                continue;

            // Pass the HEALTHY time as the HealthCheckRetryDuration. 
            // We will not migrate the UnHealthy settings as they are more dangerous.
            mrcrp!["HealthCheckRetryDuration"] = mrcrp["HealthyMachineHealthCheckRetryDuration"];

            // Remove the old unused settings
            mrcrp["HealthyMachineHealthCheckRetryDuration"].Parent.Remove();
            // Removing the parent JProperty deletes the key itself, not just its value; if the key
            // is missing, Parent access throws.
            mrcrp["UnHealthyMachineHealthCheckRetryDuration"].Parent.Remove();

            commandExecutor.ExecuteNonQuery("UPDATE [dbo].[MachinePolicy] SET [JSON] = @json WHERE [Id] = @id", new Dictionary<string, object>
            {
                { "id", machinePolicy.Id }, 
                { "json", machinePolicy.JSON.ToString(Formatting.None) }
            });
        }
    }
}
