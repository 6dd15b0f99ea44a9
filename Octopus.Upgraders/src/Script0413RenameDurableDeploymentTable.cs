/*
 * Renames the DurableDeploymentExecution table to DeploymentExecution in SQL and gives its primary
 * and foreign key constraints matching names; the export set is not changed.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Diagnostics;
using Octopus.Core.Extensions;
using Octopus.Core.Initialization;
using Octopus.Shared.Configuration;
using Octopus.Upgraders.ExportSet;
using Octopus.Upgraders.UpgradeScripts;


namespace Octopus.Upgraders.UpgradeScripts;

public class Script0413RenameDurableDeploymentTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("sp_rename 'dbo.DurableDeploymentExecution', 'DeploymentExecution'");
        // This runs after the table rename because it addresses the primary key through the
        // table's new name.
        commandExecutor.ExecuteNonQuery("sp_rename 'dbo.DeploymentExecution.PK_DurableDeployment_Id', 'PK_DeploymentExecution_Id'");
        commandExecutor.ExecuteNonQuery("sp_rename 'FK_DurableDeployment_ServerTaskId', 'FK_DeploymentExecution_ServerTaskId'");
    }
}
