using System.Data;
using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.CoreUtilities.Extensions;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// Removes project and environment ids that no longer exist from each freeze's
/// ProjectEnvironmentScope, then rewrites every freeze's JSON whether or not it changed.
/// </summary>
public class Script0454RemoveOrphansFromDeploymentFreezes : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Project and environment ids are loaded in full first so every freeze is checked against
        // the same id set.
        var deploymentFreezes = commandExecutor.Stream(
                "SELECT [Id], [JSON] FROM [dbo].[DeploymentFreeze]",
                record => new Freeze((string)record["Id"], ((string)record["JSON"]).ParseJson()))
            .ToList();

        var projectIds = commandExecutor.Stream(
                "SELECT [Id] FROM [dbo].[Project]",
                record => (string)record["Id"])
            .ToList();

        var environmentIds = commandExecutor.Stream(
                "SELECT [Id] FROM [dbo].[DeploymentEnvironment]",
                record => (string)record["Id"])
            .ToList();

        foreach (var deploymentFreeze in deploymentFreezes)
        {
            RemoveOrphanedScopes(deploymentFreeze, projectIds, environmentIds);

            commandExecutor.ExecuteNonQuery(
                "UPDATE [dbo].[DeploymentFreeze] SET [JSON]=@Json WHERE [Id] = @Id",
                new Dictionary<string, object>
                {
                    { "Id", deploymentFreeze.ID },
                    { "Json", deploymentFreeze.Json.ToString(Newtonsoft.Json.Formatting.None) }
                }
            );
        }
    }

    record Freeze(string ID, JObject Json);

    /// <summary>
    /// Expects ProjectEnvironmentScope to be an object keyed by project id, each value an array of
    /// environment ids. For example, {"P1":["E1","Gone"],"Gone2":["E2"]} becomes {"P1":["E1"]}.
    /// </summary>
    static void RemoveOrphanedScopes(Freeze freeze, List<string> projectIds, List<string> environmentIds)
    {
        var scopes = freeze.Json["ProjectEnvironmentScope"];
        
        // Remove any scopes with projectIds that no longer exist in the database
        var projectsToRemove = scopes.Where(s => !projectIds.Contains(((JProperty)s).Name)).ToList();
        
        // Remove any environmentIds from scopes that no longer exist in the database, and remove the project from the scopes if
        // there are no environments remaining. This results in scopes that only contain non-existent projects being removed.
        foreach (var scope in scopes.Except(projectsToRemove))
        {
            var environments = scope.First().Children()
                .Where(e => !environmentIds.Contains(e.Value<string>()))
                .ToList();
            foreach (var environment in environments)
            {
                environment.Remove();
            }

            // A project whose environments were all removed is dropped too, so no scope is left
            // with an empty list.
            if (scope.First().Children().ToList().None())
            {
                projectsToRemove.Add(scope);
            }
        }

        // Removing after iterating to avoid exceptions from a modified collection
        foreach (var project in projectsToRemove)
        {
            project.Remove();
        }
    }
}
