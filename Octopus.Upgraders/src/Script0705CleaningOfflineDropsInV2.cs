/*
 * Adds four columns to Executions.RetentionPolicyExecution through SQL alone, and leaves the
 * export set unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0705CleaningOfflineDropsInV2 : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // A NOT NULL column added to a table that may already hold rows needs a default, so
            // each existing row gets the fixed binary value in this named constraint. The next
            // column uses the same default.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[RetentionPolicyExecution] ADD [DeploymentIdsToDelete] varbinary(max) NOT NULL CONSTRAINT DF_RetentionPolicyExecution_DeploymentIdsToDelete DEFAULT 0x28B52FFD00581000005B5D010000;");
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[RetentionPolicyExecution] ADD [DropLocationsToDelete] varbinary(max) NOT NULL CONSTRAINT DF_RetentionPolicyExecution_DropLocationsToDelete DEFAULT 0x28B52FFD00581000005B5D010000;");
            // This column is nullable, so existing rows get NULL and no default constraint is
            // needed.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[RetentionPolicyExecution] ADD [FirstOfflineDropDeletionError] varbinary(max) NULL;");
            // Existing rows get an empty string as their directory.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Executions].[RetentionPolicyExecution] ADD [ProjectExecutionsDirectory] nvarchar(max) NOT NULL CONSTRAINT DF_RetentionPolicyExecution_ProjectExecutionsDirectory DEFAULT N'';");
        }
    }
}
