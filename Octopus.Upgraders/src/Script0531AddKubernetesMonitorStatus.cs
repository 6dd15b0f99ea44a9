/*
 * Adds monitor fields to Machine documents whose endpoint carries Kubernetes agent details,
 * marking the monitor as disabled and not registered.
 */
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0531AddKubernetesMonitorStatus : SimpleJsonColumnUpgraderScript
{
    protected override string TableName => "Machine";
    protected override string FilterTerm => "KubernetesAgentDetails";

    protected override void UpgradeDocument(JObject json, string documentId)
    {
        // A missing Endpoint or a missing details object gives null through the conditional
        // access, so those documents are returned untouched.
        var endpoint = json["Endpoint"]?["KubernetesAgentDetails"]?.Value<JObject>();
        if (endpoint == null)
        {
            return;
        }

        // Both properties are set whatever they held before, on the JObject passed in.
        endpoint["KubernetesMonitorEnabled"] = false;
        endpoint["KubernetesMonitorStatus"] = "NotRegistered";
    }
}
