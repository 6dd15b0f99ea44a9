/*
 * Creates the KubernetesTaskResourceStatus table, which holds one row per Kubernetes resource
 * status for a server task, along with a secondary index for reading those rows. Export sets are
 * not affected.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0375CreateKubernetesTaskResourceStatusTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        // ON DELETE CASCADE removes a task's status rows when its ServerTask row is deleted. The
        // unique constraint allows one row per UuId for each combination of task, target, action
        // and space. DataVersion is a rowversion that SQL Server changes on every write.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[KubernetesTaskResourceStatus] (
    [Id]            NVARCHAR (50)      NOT NULL,
    [Name]          NVARCHAR (200)     NOT NULL,
    [SpaceId]       NVARCHAR (50)      NOT NULL,
    [TargetId]      NVARCHAR (50)      NOT NULL,
    [ClusterName]   NVARCHAR (200)     NOT NULL,
    [ActionId]      NVARCHAR (50)      NOT NULL,
    [StepName]      NVARCHAR (250)     NOT NULL,
    [TaskId]        NVARCHAR (50)      NOT NULL,
    [Status]        NVARCHAR (50)      NOT NULL,
    [Kind]          NVARCHAR (50)      NOT NULL,
    [UuId]          NVARCHAR (50)      NOT NULL,
    [Namespace]     NVARCHAR (50)      NOT NULL,
    [Data]          NVARCHAR (MAX)     NOT NULL,
    [JSON]          NVARCHAR (MAX)     NOT NULL,
    [LastModified]  DATETIMEOFFSET (7) NOT NULL,
    [DataVersion]   ROWVERSION         NOT NULL,
    CONSTRAINT [PK_KubernetesTaskResourceStatus_Id] PRIMARY KEY CLUSTERED ([Id] ASC),
    CONSTRAINT [FK_KubernetesTaskResourceStatus_TaskId] FOREIGN KEY ([TaskId]) REFERENCES [dbo].[ServerTask] ([Id]) ON DELETE CASCADE,
    CONSTRAINT [UQ_KubernetesTaskResourceStatusUniqueness] UNIQUE NONCLUSTERED ([UuId] ASC, [TaskId] ASC, [TargetId] ASC, [ActionId] ASC, [SpaceId] ASC)
)
");

        // This index covers lookups filtered by TaskId, or by TaskId together with SpaceId.
        commandExecutor.ExecuteNonQuery(@"CREATE NONCLUSTERED INDEX [IX_KubernetesTaskResourceStatus_Index_read]
    ON [dbo].[KubernetesTaskResourceStatus]([TaskId] ASC, [SpaceId] ASC)");
    }
}
