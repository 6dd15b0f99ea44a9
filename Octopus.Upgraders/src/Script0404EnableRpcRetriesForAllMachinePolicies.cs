/*
 * Turns on RPC call retries for every machine policy row, and cuts retry durations that still hold
 * the ten-minute value down to 2.5 minutes. UpgradeSql reads each policy's Id and JSON, edits the
 * MachineRpcCallRetryPolicy object in memory, and then writes the whole JSON back to its row. When
 * retries are already enabled, each duration goes through
 * SetRetryDurationToNewDefaultIfUsingOldDefault. Any other policy has Enabled and both durations
 * overwritten. UpgradeExportSet does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0404EnableRpcRetriesForAllMachinePolicies : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // ToList reads every row into memory first, so no UPDATE is issued while the SELECT is
            // still being streamed.
            var machinePolicies = commandExecutor.Stream<Record>($"SELECT [Id],[JSON] FROM [dbo].[MachinePolicy]",
                    record => new Record(
                        (string)record["Id"],
                        ((string)record["JSON"]).ParseJson()
                    ))
                .ToList();

            foreach (var machinePolicy in machinePolicies)
            {
                var machinePolicyRetryPolicy = machinePolicy.JSON["MachineRpcCallRetryPolicy"];

                // Enabled counts only when its text parses as boolean true. A missing object, a
                // missing property or an unparsable value all fall to the else branch.
                if (bool.TryParse(machinePolicyRetryPolicy?["Enabled"]?.ToString(), out var retriesEnabled)
                    && retriesEnabled)
                {
                    SetRetryDurationToNewDefaultIfUsingOldDefault(
                        machinePolicyRetryPolicy,
                        "RetryDuration",
                        TimeSpan.FromMinutes(2.5));

                    SetRetryDurationToNewDefaultIfUsingOldDefault(
                        machinePolicyRetryPolicy,
                        "HealthCheckRetryDuration",
                        TimeSpan.FromMinutes(2.5));
                }
                else
                {
                    // If the policy has no MachineRpcCallRetryPolicy object, a new one is added
                    // before the settings are assigned.
                    if (machinePolicyRetryPolicy == null)
                    {
                        machinePolicyRetryPolicy = new JObject();
                        machinePolicy.JSON["MachineRpcCallRetryPolicy"] = machinePolicyRetryPolicy;
                    }
                    machinePolicyRetryPolicy["Enabled"] = true;
                    machinePolicyRetryPolicy["RetryDuration"] = TimeSpan.FromMinutes(2.5);
                    machinePolicyRetryPolicy["HealthCheckRetryDuration"] = TimeSpan.FromMinutes(2.5);
                }

                // Every policy is written back in compact form, even one whose JSON did not
                // change.
                commandExecutor.ExecuteNonQuery("UPDATE [dbo].[MachinePolicy] SET [JSON] = @json WHERE [Id] = @id",
                    new Dictionary<string, object>
                    {
                        { "id", machinePolicy.Id },
                        { "json", machinePolicy.JSON.ToString(Newtonsoft.Json.Formatting.None) }
                    });
            }
        }

        /// <summary>
        /// A value is replaced when it is absent, cannot be parsed as a TimeSpan, or equals exactly
        /// ten minutes. For example, "00:10:00" becomes 00:02:30, "00:05:00" stays, and "abc"
        /// becomes 00:02:30.
        /// </summary>
        static void SetRetryDurationToNewDefaultIfUsingOldDefault(JToken machineRpcCallRetryPolicyJson, string jsonProperty, TimeSpan newDefault)
        {
            if (!TimeSpan.TryParse(machineRpcCallRetryPolicyJson[jsonProperty]?.ToString(), out var rpcRetryDuration)
                || rpcRetryDuration == TimeSpan.FromMinutes(10))
            {
                machineRpcCallRetryPolicyJson[jsonProperty] = newDefault;
            }
        }

        class Record(string id, JObject json)
        {
            public string Id { get; } = id;
            public JObject JSON { get; } = json;
        }
    }
}
