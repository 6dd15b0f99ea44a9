/*
 * Adds a MachineRpcCallRetryPolicy object, with retries disabled, to the JSON of each
 * MachinePolicy document it is given.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0382AddRpcRetrySettingsToMachinePolicy : SimpleJsonColumnUpgraderScript
{
    protected override string? FilterTerm => null;

    protected override string TableName => "MachinePolicy";

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        // Any existing policy is replaced. The TimeSpan values are written as JSON strings, so ten
        // minutes becomes "00:10:00".
        var machineRpcPolicy = new JObject
        {
            { "Enabled", false },
            { "RetryDuration", TimeSpan.FromMinutes(10) },
            { "HealthyMachineHealthCheckRetryDuration", TimeSpan.FromMinutes(10) },
            { "UnHealthyMachineHealthCheckRetryDuration", TimeSpan.FromMinutes(2) }
        };
        json["MachineRpcCallRetryPolicy"] = machineRpcPolicy;
    }
}
