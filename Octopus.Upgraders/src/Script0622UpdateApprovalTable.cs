/*
 * Reshapes the Approval table. It renames Description to Notes and adds a required Status column.
 * It then makes Notes and UserId non-nullable, and it rebuilds the user/approval uniqueness as a
 * constraint.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0622UpdateApprovalTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // Nothing stored in tarball, if origin DB doesn't have column, restored DB won't need it
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"EXEC sp_rename 'Approval.Description', 'Notes'");
        // The column is NOT NULL with no default, so this ADD succeeds only while Approval has no
        // rows.
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[Approval] add Status [nvarchar](10) NOT NULL;");
        // SQL Server refuses ALTER COLUMN on a column an index depends on. So the index over
        // UserId is dropped before the column change and recreated at 222.
        commandExecutor.ExecuteNonQuery(@"DROP INDEX [UQ_ApprovalUserServerTaskApproval] ON [dbo].[Approval]");
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[Approval] ALTER COLUMN Notes NVARCHAR(MAX) NOT NULL");
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[Approval] ALTER COLUMN UserId NVARCHAR(50) NOT NULL");
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[Approval] ADD CONSTRAINT [UQ_ApprovalUserServerTaskApproval] UNIQUE NONCLUSTERED ([UserId], [ServerTaskApprovalId])");
    }
}
