/*
 * Creates the ApprovalPolicy table with a clustered primary key on Id and no other indexes.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0614CreateApprovalPolicyTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(
        IDbCommandExecutor commandExecutor,
        IUpgradeLog log)
    {
        // Approvers is required while both tag columns and Description may be NULL. DataVersion is
        // a rowversion that SQL Server updates on every change.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [dbo].[ApprovalPolicy] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_ApprovalPolicy_Id] PRIMARY KEY CLUSTERED,
    [Name] [nvarchar](200) NOT NULL,
    [Description] [nvarchar](max) NULL,
    [SpaceId] [nvarchar](50) NOT NULL,
    [ProjectTags] [nvarchar](max) NULL,
    [EnvironmentTags] [nvarchar](max) NULL,
    [Approvers] [nvarchar](max) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL)");
    }
}
