/*
 * Removes TenantProjectEnvironments links to projects and deployment environments that no longer
 * exist. Rows whose project is missing are deleted directly in SQL. Then all environment Ids are
 * loaded, and each distinct row whose DeploymentEnvironmentIds array names a missing environment
 * is passed, along with that Id list and the log, to RemoveTenantEnvironmentConnections.
 */
using System;
using System.Data;
using System.Linq;
using DbUp.Engine.Output;
using Newtonsoft.Json;
using Octopus.Core.Initialization;
using Octopus.Shared.Configuration;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    public partial class Script0528RemoveOrphanedTenantEnvironments : UpgradeScript
    {
        /// <summary>
        /// These are the default serializer settings used to parse each row's environment Id array.
        /// </summary>
        private readonly JsonSerializerSettings jsonSettings = JsonSerialization.GetDefaultSerializerSettings();

        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        /// <summary>
        /// The orphaned-project delete runs first, so the environment query does not pick up the
        /// rows it removes.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            
            // Delete TenantProjectEnvironments where project id does not exist
            commandExecutor.ExecuteNonQuery($@"
                DELETE FROM [dbo].[TenantProjectEnvironments] WHERE ProjectId IN (
                    SELECT ProjectId
                        FROM [dbo].[TenantProjectEnvironments] tpe
                        LEFT JOIN Project p ON p.Id = tpe.ProjectId
                        WHERE p.Id IS NULL)
            ");
            
            // Fix any DeploymentEnvironmentIds inside the TenantProjectEnvironments that don't have any corresponding DeploymentEnvironment 
            var environments = commandExecutor.Stream("SELECT Id FROM [dbo].[DeploymentEnvironment];", row => (string) row[0])
                .ToArray();
            
            // CROSS APPLY OPENJSON turns each array into one row per Id, and the LEFT JOIN with
            // de.Id IS NULL keeps only the Ids that have no environment. For example, the array
            // [A, X, Y] with X and Y missing gives two joined rows, and DISTINCT reduces them to
            // one result.
            var tenantProjectEnvironments = commandExecutor.Stream(@"
                SELECT DISTINCT tpe.TenantId, tpe.ProjectId, tpe.DeploymentEnvironmentIds
                  FROM [dbo].[TenantProjectEnvironments] AS tpe
                           CROSS APPLY
                       OPENJSON(tpe.DeploymentEnvironmentIds) AS e
                           LEFT JOIN [dbo].[DeploymentEnvironment] de ON de.Id = e.value
                  WHERE de.Id IS NULL",
                    row => new TenantProjectEnvironment(
                            row.GetString(0)!,
                            row.GetString(1)!,
                            JsonConvert.DeserializeObject<string[]>(row.GetString(2)!, jsonSettings) ?? Array.Empty<string>()
                        ))
                .ToList();
            
            // ToList has already materialized every row, so all reads finish before this loop
            // makes any change.
            foreach (var tenantProjectEnvironment in tenantProjectEnvironments)
            {
                RemoveTenantEnvironmentConnections(commandExecutor, tenantProjectEnvironment, environments, log);
            }
        }

        /// <summary>
        /// DeploymentEnvironmentIds is never null, because a null deserialization falls back to an
        /// empty array.
        /// </summary>
        record TenantProjectEnvironment(string TenantId, string ProjectId, string[] DeploymentEnvironmentIds);
    }
}
