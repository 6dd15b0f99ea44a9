/*
 * Creates two tables for recorded compliance policy evaluations. Each row of the first describes
 * one evaluated target, and the second holds any number of rule rows pointing back at a target.
 * The target table is created first because the rule table's foreign key references it.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// Upgrade script to add a new EvaluatedCompliancePolicyTarget table
/// and the EvaluatedCompliancePolicyRule table that references it.
/// </summary>
public class Script0582AddEvaluatedCompliancePolicyTarget : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        // Id is a bigint IDENTITY starting at 1 and is the clustered primary key, so new rows are
        // appended in insert order.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [dbo].[EvaluatedCompliancePolicyTarget] (
    [Id] [bigint] IDENTITY(1,1) NOT NULL,
    [TargetType] [nvarchar](200) NOT NULL,
    [TargetId] [nvarchar](50) NOT NULL,
    [Input] [nvarchar](max) NOT NULL,
    [Allowed] [bit] NOT NULL,
    [Timestamp] [datetimeoffset](7) NOT NULL,

    CONSTRAINT [PK_EvaluatedCompliancePolicy_Id] PRIMARY KEY CLUSTERED ([Id] ASC)
);");

        // The index on (TargetType, TargetId) is not unique, so the same target can appear on many
        // evaluation rows and still be found without a full scan.
        commandExecutor.ExecuteNonQuery(@"CREATE NONCLUSTERED INDEX [IX_EvaluatedCompliancePolicyTarget_TargetType_TargetId] ON [dbo].[EvaluatedCompliancePolicyTarget] ([TargetType], [TargetId]);");

        // ON DELETE CASCADE removes a target's rule rows when the target row is deleted. Reason is
        // the only nullable column, and each rule stores the GitRef and GitCommit it was read
        // from.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [dbo].[EvaluatedCompliancePolicyRule] (
    [Id] [bigint] IDENTITY(1,1) NOT NULL,
    [GitRef] [nvarchar](300) NOT NULL,
    [Slug] [nvarchar](200) NOT NULL,
    [GitCommit] [nvarchar](50) NOT NULL,
    [Name] [nvarchar](300) NOT NULL,
    [Conditions] [nvarchar](max) NOT NULL,
    [Allowed] [bit] NOT NULL,
    [Reason] [nvarchar](max) NULL,
    [EvaluatedCompliancePolicyTargetId] [bigint] NOT NULL,

    CONSTRAINT [PK_EvaluatedCompliancePolicyRule_Id] PRIMARY KEY CLUSTERED ([Id] ASC),
    
    CONSTRAINT [FK_EvaluatedCompliancePolicyRule_EvaluatedCompliancePolicyTargetId] 
    FOREIGN KEY ([EvaluatedCompliancePolicyTargetId]) REFERENCES [dbo].[EvaluatedCompliancePolicyTarget]([Id]) ON DELETE CASCADE
);");
    }
}
