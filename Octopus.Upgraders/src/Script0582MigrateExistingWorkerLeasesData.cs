/*
 * Rewrites the compressed JSON in each process execution's WorkerLeases column so that
 * LeasedPackageWorkers changes from an object keyed by lease key into an array of entries.
 * Matching rows are read into memory first. Each row is then decompressed, parsed, reshaped,
 * recompressed and written back with a parameterised UPDATE by Id. A document is left untouched if
 * LeasedPackageWorkers is absent, has no child values, or is not a JSON object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0582MigrateExistingWorkerLeasesData : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // ToList buffers every matching row before the loop starts, so all reads finish before
            // any UPDATE is issued against the same table.
            var rows = commandExecutor.Stream(
                @"SELECT [Id], [WorkerLeases]
                  FROM [Executions].[ProcessExecutions]
                  WHERE [WorkerLeases] IS NOT NULL AND [WorkerLeases] <> 0",
                reader => new ProcessExecutionRow
                {
                    Id = reader.GetString(0),
                    WorkerLeases = (byte[])reader.GetValue(1)
                }).ToList();

            foreach (var row in rows)
            {
                var json = JObject.Parse(ZstdCompressionHelper.DecompressBytes(row.WorkerLeases));

                // Skips documents where the key is absent or holds an empty object or array.
                if (!json.TryGetValue("LeasedPackageWorkers", out var leasedPackageWorkersToken) || !leasedPackageWorkersToken.HasValues)
                    continue;

                var newLeasedPackageWorkers = new JArray();
                // Only the object form is converted; a LeasedPackageWorkers value that is already
                // an array is not rewritten and no UPDATE is issued for that row.
                if (leasedPackageWorkersToken is JObject leasedPackageWorkersObject)
                {
                    foreach (var leasedPackageWorker in leasedPackageWorkersObject)
                    {
                        var newJObject = new JObject
                        {
                            ["LeaseKey"] = leasedPackageWorker.Key,
                            ["LeasedPackageWorkerDetails"] = new JArray()
                        };

                        // Each old value is an array of Item1/Item2 pairs, so {"k": [{"Item1": L,
                        // "Item2": W}]} becomes [{"LeaseKey": "k", "LeasedPackageWorkerDetails":
                        // [{"ExecutionsWorkerLease": L, "ExecutionsWorker": W}]}].
                        foreach (var packageWorker in leasedPackageWorker.Value as JArray)
                        {
                            var oldJObject = packageWorker as JObject;
                            var newPackageWorker = new JObject
                            {
                                ["ExecutionsWorkerLease"] = oldJObject["Item1"],
                                ["ExecutionsWorker"] = oldJObject["Item2"]
                            };
                            ((JArray)newJObject["LeasedPackageWorkerDetails"]).Add(newPackageWorker);
                        }

                        newLeasedPackageWorkers.Add(newJObject);
                    }

                    json["LeasedPackageWorkers"] = newLeasedPackageWorkers;

                    // The whole document is recompressed, so any other properties in it are
                    // written back unchanged alongside the reshaped list.
                    var compressedJson = ZstdCompressionHelper.CompressJsonToken(json);
                    commandExecutor.ExecuteNonQuery(
                        "UPDATE [Executions].[ProcessExecutions] SET [WorkerLeases] = @WorkerLeases WHERE [Id] = @Id",
                        new Dictionary<string, object> { { "WorkerLeases", compressedJson }, { "Id", row.Id } });
                }
            }
        }

        /// <summary>
        /// Holds one row read from ProcessExecutions: the row Id and the raw compressed
        /// WorkerLeases bytes.
        /// </summary>
        private class ProcessExecutionRow
        {
            public string Id { get; set; } = string.Empty;
            public byte[] WorkerLeases { get; set; } = Array.Empty<byte>();
        }
    }
}
