/*
 * Fills in missing communication settings on every machine policy row. Each policy's JSON is
 * loaded, AddDefaultIfDoesNotExist is applied for six settings, and the whole JSON is written back
 * to its row. Values that are already present are left as they are.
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
    public class Script0406AddMissingDefaultCommunicationMachinePolicyProperties : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // All rows are read into memory before the first UPDATE runs.
            var machinePolicies = commandExecutor.Stream<Record>($"SELECT [Id],[JSON] FROM [dbo].[MachinePolicy]",
                    record => new Record(
                        (string)record["Id"],
                        ((string)record["JSON"]).ParseJson()
                    ))
                .ToList();

            foreach (var machinePolicy in machinePolicies)
            {
                AddDefaultIfDoesNotExist(machinePolicy, "PollingRequestQueueTimeout", TimeSpan.FromMinutes(2));
                AddDefaultIfDoesNotExist(machinePolicy, "PollingRequestMaximumMessageProcessingTimeout", TimeSpan.FromMinutes(10));
                AddDefaultIfDoesNotExist(machinePolicy, "ConnectionRetrySleepInterval", TimeSpan.FromSeconds(1));
                // The count limit is stored as a JSON number. The other defaults are TimeSpans,
                // which Json.NET writes as strings such as "00:02:00".
                AddDefaultIfDoesNotExist(machinePolicy, "ConnectionRetryCountLimit", 5);
                AddDefaultIfDoesNotExist(machinePolicy, "ConnectionRetryTimeLimit", TimeSpan.FromMinutes(5));
                AddDefaultIfDoesNotExist(machinePolicy, "ConnectionConnectTimeout", TimeSpan.FromSeconds(60));

                // Every row is updated, whether or not a default was added to it.
                commandExecutor.ExecuteNonQuery("UPDATE [dbo].[MachinePolicy] SET [JSON] = @json WHERE [Id] = @id",
                    new Dictionary<string, object>
                    {
                        { "id", machinePolicy.Id },
                        { "json", machinePolicy.JSON.ToString(Newtonsoft.Json.Formatting.None) }
                    });
            }
        }

        static void AddDefaultIfDoesNotExist(Record machinePolicy, string jsonProperty, object defaultValue)
        {
            // A property counts as missing when it is absent or its text is empty or whitespace. A
            // stored 0 or "00:00:00" is kept.
            if (string.IsNullOrWhiteSpace(machinePolicy.JSON[jsonProperty]?.ToString()))
            {
                machinePolicy.JSON[jsonProperty] = JToken.FromObject(defaultValue);
            }
        }

        /// <summary>
        /// Pairs a policy's Id with its parsed JSON, which is edited in place before being written
        /// back.
        /// </summary>
        class Record
        {
            public Record(string id, JObject json)
            {
                Id = id;
                JSON = json;
            }

            public string Id { get; }
            public JObject JSON { get; }
        }
    }
}
