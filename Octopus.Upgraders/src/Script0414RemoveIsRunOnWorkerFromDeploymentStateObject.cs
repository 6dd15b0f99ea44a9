/*
 * Removes the IsRunOnWorker property from each action in every deployment's
 * StateObject.PlannedSteps JSON. Rows come from a query that keeps only deployments whose JSON has
 * a StateObject. Each row's JSON is parsed, edited in place, reserialized without indentation and
 * written back with a parameterised UPDATE keyed by Id. Export sets are not changed.
 */
using System.Linq;
using DbUp.Engine.Output;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Extensions;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;


namespace Octopus.Upgraders.UpgradeScripts;

public class Script0414RemoveIsRunOnWorkerFromDeploymentStateObject : UpgradeScript
{
    public class DeploymentStateObjRow
    {
        public string Id { get; set; }
        public JObject Json { get; set; }
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        var deploymentStateObjRows = commandExecutor.Stream("SELECT [Id], [JSON] as [JSON] FROM [dbo].[Deployment] " +
                                                            " WHERE JSON_QUERY([JSON], '$.StateObject') IS NOT NULL", record =>
            new DeploymentStateObjRow
            {
                Id = (string)record["Id"],
                Json = ((string)record["JSON"]).ParseJson()
            });

        foreach (var deploymentStateObjRow in deploymentStateObjRows)
        {
            log.LogInformation("Processing " + deploymentStateObjRow.Id);
            // Null-conditional access gives null when StateObject or PlannedSteps is missing, and
            // a step without Actions adds an empty sequence rather than throwing.
            var actions = deploymentStateObjRow.Json["StateObject"]
                ?["PlannedSteps"]
                ?.Children<JObject>()
                .SelectMany(step => step["Actions"]?.Children<JObject>() ?? JEnumerable<JObject>.Empty).ToList();

            // A null list means there are no PlannedSteps, so the row gets no UPDATE and no
            // completion log. Any other row is rewritten even if none of its actions held the
            // property.
            if (actions != null)
            {
                foreach (var step in actions)
                {
                    step.Remove("IsRunOnWorker");
                }

                var content = JsonConvert.SerializeObject(deploymentStateObjRow.Json, Formatting.None);

                commandExecutor.ExecuteNonQuery("UPDATE [dbo].[Deployment] SET [JSON] = @json" +
                                                 " WHERE [Id] = @id", new Dictionary<string, object>()
                {
                    { "@id", deploymentStateObjRow.Id },
                    { "@json", content }
                });

                log.LogInformation("Processed " + deploymentStateObjRow.Id);
            }
        }
    }
}
