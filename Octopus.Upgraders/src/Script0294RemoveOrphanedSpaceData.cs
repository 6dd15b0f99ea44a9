/*
 * Finds SpaceId values in the listed space-scoped tables that match no row of the Space table, and
 * records each one as a row in DeletedSpace. The export set is left unchanged. Every table is read
 * before any insert runs, so all orphan ids are gathered before anything is written.
 */
using Octopus.Core.Initialization;
using Octopus.CoreUtilities.Extensions;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0294RemoveOrphanedSpaceData : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // There are no data changes for this upgrade script.
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Each table here must have a SpaceId column, because SelectSql reads that column by name
        // and the query fails for a table without it.
        var tableNames = new List<string>
        {
            "Account",
            "ActionTemplate",
            "ActionTemplateVersion",
            "Artifact",
            "BuildInformation",
            "Certificate",
            "Channel",
            "DashboardConfiguration",
            "Deployment",
            "DeploymentEnvironment",
            "DeploymentHistory",
            "DeploymentProcess",
            "DeploymentSettings",
            "Feed",
            "GitEntityStash",
            "Interruption",
            "Invitation",
            "LibraryVariableSet",
            "Lifecycle",
            "Machine",
            "MachinePolicy",
            "NuGetPackage",
            "Project",
            "ProjectGroup",
            "ProjectTrigger",
            "Proxy",
            "Release",
            "Runbook",
            "RunbookProcess",
            "RunbookRun",
            "RunbookRunHistory",
            "RunbookSnapshot",
            "ScopedUserRole",
            "ServerTask",
            "Subscription",
            "TagSet",
            "Team",
            "Tenant",
            "TenantVariable",
            "VariableSet",
            "Worker",
            "WorkerPool",
            "WorkerTaskLease"
        };

        var removedSpaceIds = new List<string>();

        foreach (var tableName in tableNames)
        {
            // Each query returns the distinct SpaceIds in one table that have no matching
            // Space.Id. ToList reads the whole stream before the next table is queried.
            var spaceIds = commandExecutor.Stream(SelectSql(tableName), record => (string)record["SpaceId"]).ToList();
            removedSpaceIds.AddRangeUnique(spaceIds);
        }
        
        // Each collected id becomes one DeletedSpace row. No rows are deleted from the scanned
        // tables here.
        foreach (var removedSpaceId in removedSpaceIds)
        {
            // The orphan id also serves as the Name, since no Space row is left to supply one, and
            // JSON is stored as an empty object.
            commandExecutor.ExecuteNonQuery(@"INSERT INTO [dbo].[DeletedSpace]
                           ([Id]
                           ,[Name]
                           ,[JSON])
                     VALUES
                           (@id
                           ,@name
                           ,@json)
                ", new Dictionary<string, object?>
            {
                { "id", removedSpaceId},
                { "name", removedSpaceId },
                { "json", "{}" }
            });
        }
    }
    
    /// <summary>
    /// For example, "Machine" yields a query over [dbo].[Machine]. While Space has rows, a NULL
    /// SpaceId compares as unknown in NOT IN and is left out of the result.
    /// </summary>
    static string SelectSql(string tableName)
    {
        //NOTE: It's okay for SpaceId to be null as we are filtering only for orphaned values.
        return $"SELECT DISTINCT [SpaceId] FROM [dbo].[{tableName}] WHERE [SpaceId] NOT IN (SELECT [Id] FROM [Space])";
    }
}
