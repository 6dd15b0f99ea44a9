/*
 * Deletes rows whose SpaceId belongs to a space that no longer exists. Those spaces are found from
 * ServerTask, and one parameterised DELETE is then run against each table in the list.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0350CleanupOrphanedSpaceData : UpgradeScript
{
    /// <summary>
    /// Deletes run in the order of this list, each against a table that has a SpaceId column.
    /// </summary>
    readonly string[] tableNames =
    {
        "Certificate",
        "DashboardConfiguration",
        "DynamicInfrastructureLifecycle",
        "Account",
        "DeploymentEnvironment",
        "Feed",
        "GitCredential",
        "InsightsReport",
        "Lifecycle",
        "Machine",
        "DeploymentTargetMetadataInspection",
        "Proxy",
        "Worker",
        "WorkerTaskLease",
        "NuGetPackage",
        "BuildInformation",
        "MachinePolicy",
        "ActionTemplate",
        "ActionTemplateVersion",
        "Channel",
        "DeploymentHistory",
        "Deployment",
        "DeploymentProcess",
        "DeploymentSettings",
        "GitEntityStash",
        "ProjectGroup",
        "Project",
        "ProjectTrigger",
        "Release",
        "Runbook",
        "RunbookProcess",
        "RunbookRunHistory",
        "RunbookRun",
        "RunbookSnapshot",
        "ServerTaskApproval",
        "Artifact",
        "Interruption",
        "ServerTask",
        "Subscription",
        "TagSet",
        "Tenant",
        "Invitation",
        "ScopedUserRole",
        "Team",
        "LibraryVariableSet",
        "TenantVariable",
        "VariableSet",
        "WorkerPool"
    };

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // No migration for export/import (Octopus servers are upgraded in place)
        // See comments in ExportHandler.IncludeScriptRunnerInfo
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Orphaned spaces are detected only through ServerTask, so a missing space with no server
        // tasks is not found here.
        var deletedSpacesWithOrphanedData = new List<string>();
        commandExecutor.ExecuteReader("SELECT DISTINCT SpaceId FROM [dbo].[ServerTask] WHERE SpaceId NOT IN (SELECT Id FROM Space)",
            reader =>
            {
                deletedSpacesWithOrphanedData.Add(reader.GetString(0));
            });

        // Each space id becomes its own parameter, e.g. two ids produce SpaceId0 and SpaceId1 and
        // the text "@SpaceId0,@SpaceId1".
        var parameters = new Dictionary<string, object>();
        var parameterNames = new List<string>();
        for (var j = 0; j < deletedSpacesWithOrphanedData.Count; j++)
        {
            parameters.Add($"SpaceId{j}", deletedSpacesWithOrphanedData[j]);
            parameterNames.Add($"@SpaceId{j}");
        }

        // With no orphaned spaces the filter becomes IN (NULL), which matches no row, so every
        // DELETE removes nothing.
        var spaceIdsToDelete = parameterNames.Count == 0 ? "NULL" : string.Join(',', parameterNames);

        for (var i = 0; i < tableNames.Length; i++)
        {
            var tableName = tableNames[i];
            log.LogInformation($"Deleting orphaned data from {tableName} {i + 1} of {tableNames.Length}");
            // The same parameter set is reused for every table, and progress is logged as 1 of N,
            // 2 of N, and so on.
            commandExecutor.ExecuteNonQuery($"DELETE FROM [dbo].[{tableName}] WHERE SpaceId IN ({spaceIdsToDelete})", parameters);
        }
    }
}
