/*
 * Renames Dashboard.ProjectDynamicEnvironmentOverviewReadModel to ProjectDeploymentReadModel,
 * gives its primary key and unique constraint matching names, moves it into the
 * DynamicEnvironments schema and then drops the emptied Dashboard schema.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0358RenameProjectDynamicEnvironmentOverviewReadModelAndMoveToDynamicEnvironmentSchema : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // Do nothing
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // sp_rename changes only the name, so the table is still in Dashboard at this point,
            // and the constraint renames below still address it through Dashboard.
            commandExecutor.ExecuteNonQuery("exec sp_rename 'Dashboard.ProjectDynamicEnvironmentOverviewReadModel', 'ProjectDeploymentReadModel'");
            commandExecutor.ExecuteNonQuery("EXEC sp_rename N'Dashboard.PK_ReadModel_Id', N'PK_ProjectDeploymentReadModel_Id', N'OBJECT'");
            commandExecutor.ExecuteNonQuery("EXEC sp_rename N'Dashboard.UC_EnvironmentProject', N'UC_ProjectDeploymentReadModel_EnvironmentProject', N'OBJECT'");
            commandExecutor.ExecuteNonQuery("ALTER SCHEMA DynamicEnvironments TRANSFER Dashboard.ProjectDeploymentReadModel");
            // DROP SCHEMA fails while the schema still holds objects, so it has to come after the
            // transfer.
            commandExecutor.ExecuteNonQuery("DROP SCHEMA Dashboard");
        }
    }
}
