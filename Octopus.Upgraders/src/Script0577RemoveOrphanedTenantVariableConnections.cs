/*
 * Deletes TenantVariable rows whose owner or tenant link no longer holds, in five passes, each one
 * logged. Each pass tests only other tables, so the final result does not depend on the order of
 * the passes. The order only decides which log message a given row is removed under.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    [UpgradeScript]
    public class Script0577RemoveOrphanedTenantVariableConnections : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // We don't need to migrate the exported data
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            log.LogInformation("Removing TenantVariable records for Projects where tenant-project connection is missing...");
            // A project-owned row survives only if TenantProjectEnvironments pairs its TenantId
            // with OwnerId as the project.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM dbo.TenantVariable
WHERE OwnerType = 'Project'
AND NOT EXISTS (
    SELECT 1 
    FROM dbo.TenantProjectEnvironments tpe 
    WHERE tpe.TenantId = TenantVariable.TenantId 
    AND tpe.ProjectId = TenantVariable.OwnerId
)");

            log.LogInformation("Removing TenantVariable records for LibraryVariableSets where no connected project uses the library variable set...");
            // IncludedLibraryVariableSetIds is treated as a pipe-delimited list. With OwnerId B
            // and a stored value of "|A|B|", the pattern '%|B|%' matches, so the row is kept only
            // when the whole id sits between two pipes in some connected project.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM dbo.TenantVariable
WHERE OwnerType = 'LibraryVariableSet'
AND NOT EXISTS (
    SELECT 1 
    FROM dbo.TenantProjectEnvironments tpe
    INNER JOIN dbo.Project p ON p.Id = tpe.ProjectId
    WHERE tpe.TenantId = TenantVariable.TenantId
    AND p.IncludedLibraryVariableSetIds LIKE '%|' + TenantVariable.OwnerId + '|%'
)");

            log.LogInformation("Removing TenantVariable records where the owner Project no longer exists...");
            // This pass also removes rows that the connection check kept because a
            // TenantProjectEnvironments row still names a deleted project.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM dbo.TenantVariable
WHERE OwnerType = 'Project'
AND NOT EXISTS (SELECT 1 FROM dbo.Project p WHERE p.Id = TenantVariable.OwnerId)");

            log.LogInformation("Removing TenantVariable records where the owner LibraryVariableSet no longer exists...");
            commandExecutor.ExecuteNonQuery(@"DELETE FROM dbo.TenantVariable
WHERE OwnerType = 'LibraryVariableSet'
AND NOT EXISTS (SELECT 1 FROM dbo.LibraryVariableSet lvs WHERE lvs.Id = TenantVariable.OwnerId)");

            log.LogInformation("Removing TenantVariable records where the tenant no longer exists...");
            // This pass covers every OwnerType, not just Project and LibraryVariableSet.
            commandExecutor.ExecuteNonQuery(@"DELETE FROM dbo.TenantVariable
WHERE NOT EXISTS (SELECT 1 FROM dbo.Tenant t WHERE t.Id = TenantVariable.TenantId)");

            log.LogInformation("Orphaned TenantVariable cleanup completed.");
        }
    }
}
