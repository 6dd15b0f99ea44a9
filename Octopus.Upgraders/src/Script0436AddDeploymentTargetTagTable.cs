/*
 * Creates DeploymentTargetTag, whose rows are tags scoped to a space, and
 * DeploymentTargetTagMachine, which links tag Ids to machine Ids.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0436AddDeploymentTargetTagTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The tag Id is a plain int with no identity, so inserts must supply it. Only the link
        // table's Id is generated. Keys are added after both tables exist, and deleting a tag
        // cascades to its machine links. The link table's only key is its identity Id, so the same
        // tag and machine pair may appear in more than one row. MachineId has no foreign key here.
        commandExecutor.ExecuteNonQuery(@"
PRINT 'Creating DeploymentTargetTag Table'

CREATE TABLE [dbo].[DeploymentTargetTag] (
    [Id]       [int] NOT NULL,
    [Name]     [nvarchar](200) NOT NULL,
    [Slug]     [nvarchar](200) NOT NULL,
    [SpaceId]  [nvarchar](50) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] ROWVERSION NOT NULL
);

CREATE TABLE [dbo].[DeploymentTargetTagMachine] (
    [Id]       [bigint] IDENTITY(1,1) NOT NULL,
    [TargetTagId] [int] NOT NULL,
    [MachineId] [nvarchar](50) NOT NULL
);

ALTER TABLE [dbo].[DeploymentTargetTag] ADD CONSTRAINT [PK_DeploymentTargetTag] PRIMARY KEY CLUSTERED ([Id]);
ALTER TABLE [dbo].[DeploymentTargetTagMachine] ADD CONSTRAINT [PK_DeploymentTargetTagMachine] PRIMARY KEY CLUSTERED ([Id]);

ALTER TABLE [dbo].[DeploymentTargetTagMachine] ADD CONSTRAINT [FK_DeploymentTargetTagMachine_DeploymentTargetTag_TargetTagId] FOREIGN KEY ([TargetTagId]) REFERENCES [dbo].[DeploymentTargetTag] ([Id]) ON DELETE CASCADE;
");
    }
}
