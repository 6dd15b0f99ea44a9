/*
 * Reshapes the ApprovalPolicy table: both tag columns become required, the Approvers column is
 * replaced by separate user and team id columns, and policy names become unique within a space.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0616FixApprovalPolicyTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Setting a tag column to NOT NULL fails if any existing row has a NULL there.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ApprovalPolicy] ALTER COLUMN ProjectTags [nvarchar](max) NOT NULL;");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ApprovalPolicy] ALTER COLUMN EnvironmentTags [nvarchar](max) NOT NULL;");
        // Dropping Approvers discards its values, and nothing copies them into the new id columns.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ApprovalPolicy] DROP COLUMN Approvers;");
        // These columns are NOT NULL with no default, so the ADD fails unless the table has no
        // rows.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ApprovalPolicy] ADD ApprovingUserIds [nvarchar](max) NOT NULL;");
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ApprovalPolicy] ADD ApprovingTeamIds [nvarchar](max) NOT NULL;");
        // The constraint fails to apply if two existing policies in the same space share a name.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ApprovalPolicy] ADD CONSTRAINT [UQ_ApprovalPolicyUniqueNamePerSpace] UNIQUE NONCLUSTERED ([Name] ASC, [SpaceId] ASC)");
    }
}
