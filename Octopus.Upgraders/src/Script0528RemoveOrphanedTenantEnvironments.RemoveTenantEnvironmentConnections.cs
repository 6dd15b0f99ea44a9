/*
 * Rewrites one tenant's environment list for a project so that it holds only environments that
 * still exist, and logs how many were dropped.
 */
using System.Collections.Generic;
using System.Linq;
using DbUp.Engine.Output;
using Newtonsoft.Json;
using Octopus.Core.Initialization;

namespace Octopus.Upgraders.UpgradeScripts
{
    public partial class Script0528RemoveOrphanedTenantEnvironments
    {
        /// <summary>
        /// Keeps only the environment ids that still exist and writes the list back to the tenant's
        /// connection to the project.
        /// </summary>
        void RemoveTenantEnvironmentConnections(IDbCommandExecutor commandExecutor, TenantProjectEnvironment tenantProjectEnvironment, string[] environments, IUpgradeLog log)
        {
            // Keeps ids in their stored order by exact string match. With stored Env-1, Env-2,
            // Env-3 and existing Env-1, Env-3, the result is Env-1, Env-3.
            var remaining = tenantProjectEnvironment.DeploymentEnvironmentIds.Where(environments.Contains).ToArray();
            // The count logged is stored minus kept, which is 1 in that example.
            log.LogInformation($"Removing {tenantProjectEnvironment.DeploymentEnvironmentIds.Length - remaining.Length} missing environment(s) from tenant {tenantProjectEnvironment.TenantId} on project {tenantProjectEnvironment.ProjectId}.");

            // The row is found by tenant and project, and the kept list is written back as JSON
            // text. An empty list is written too; the row is not deleted.
            commandExecutor.ExecuteNonQuery(@"
                UPDATE [dbo].[TenantProjectEnvironments] SET [DeploymentEnvironmentIds] = @DeploymentEnvironmentIds
                WHERE [TenantId] = @TenantId AND [ProjectId] = @ProjectId",
                new Dictionary<string, object>
                {
                    { "DeploymentEnvironmentIds", JsonConvert.SerializeObject(remaining, jsonSettings) },
                    { "TenantId", tenantProjectEnvironment.TenantId },
                    { "ProjectId", tenantProjectEnvironment.ProjectId }
                });
        }
    }
}
