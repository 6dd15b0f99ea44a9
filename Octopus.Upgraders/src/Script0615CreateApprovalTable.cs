/*
 * Creates the Approval table, which links an optional user to a server task approval, and then
 * adds foreign keys to User and ServerTaskApproval in later statements that need the table to
 * exist already.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0615CreateApprovalTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The unique index lets each user hold at most one row per server task approval. SQL
        // Server treats NULLs as equal in a unique index, so each approval can have only one row
        // with a null UserId.
        commandExecutor.ExecuteNonQuery(@"
                CREATE TABLE [dbo].[Approval] (
                [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_Approval_Id] PRIMARY KEY CLUSTERED,
                [Name] [nvarchar](200) NOT NULL,
                [Description] [nvarchar](max) NULL,
                [SpaceId] [nvarchar](50) NOT NULL,
                [UserId] [nvarchar](50) NULL,
                [ServerTaskApprovalId] [nvarchar](50) NOT NULL,
                [LastModified] [datetimeoffset](7) NOT NULL,
                [DataVersion] [timestamp] NOT NULL,
            );

                CREATE UNIQUE INDEX UQ_ApprovalUserServerTaskApproval ON [dbo].[Approval] ([UserId], [ServerTaskApprovalId]);
");

        // The User and ServerTaskApproval tables must exist before these constraints are added, or
        // the statements fail.
        commandExecutor.ExecuteNonQuery(
            "ALTER TABLE [dbo].[Approval] ADD CONSTRAINT [FK_Approval_User_UserId] FOREIGN KEY ([UserId]) REFERENCES [dbo].[User] ([Id]);");
        commandExecutor.ExecuteNonQuery(
            "ALTER TABLE [dbo].[Approval] ADD CONSTRAINT [FK_Approval_ServerTaskApproval_ServerTaskApprovalId] FOREIGN KEY ([ServerTaskApprovalId]) REFERENCES [dbo].[ServerTaskApproval] ([Id]);");
    }
}
