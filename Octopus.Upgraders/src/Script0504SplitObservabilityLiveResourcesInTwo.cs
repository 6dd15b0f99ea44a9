/*
 * Drops the Observability LiveResources table and replaces it with two tables, one for child
 * Kubernetes resources and one for applied Kubernetes resources. Both tables reference
 * ApplicationInstances, and the applied table also references DesiredResources. Each key uses ON
 * DELETE NO ACTION, so a parent row cannot be deleted while dependent rows exist. Data in
 * LiveResources is discarded, not copied, and the indexes are created only after both tables
 * exist.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0504SplitObservabilityLiveResourcesInTwo : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // This drop has no IF EXISTS guard, so the table must be present when this runs.
        commandExecutor.ExecuteNonQuery("DROP TABLE [Observability].[LiveResources];");

        // Child resources are identified by application instance, machine and SqlResourceKey. The
        // primary key is nonclustered so that the clustered index can be the ApplicationInstanceId
        // and MachineId pair created below. DataVersion is a rowversion maintained by SQL Server.
        commandExecutor.ExecuteNonQuery("""
            CREATE TABLE [Observability].[ChildKubernetesMonitoredResources] (
                [ApplicationInstanceId] uniqueidentifier NOT NULL,
                [MachineId] nvarchar(50) NOT NULL,
                [SqlResourceKey] varchar(1015) NOT NULL,
                [Id] uniqueidentifier NOT NULL,
                [Status_StatusCode] int NOT NULL,
                [Status_Message] nvarchar(max) NOT NULL,
                [Name] varchar(253) NOT NULL,
                [KubernetesNamespace] varchar(253) NULL,
                [GroupVersionKind_Group] varchar(253) NOT NULL,
                [GroupVersionKind_Version] varchar(253) NOT NULL,
                [GroupVersionKind_Kind] varchar(253) NOT NULL,
                [ParentResourceId] uniqueidentifier NULL,
                [LastUpdated] datetimeoffset NOT NULL,
                [DataVersion] rowversion NOT NULL,
                CONSTRAINT [PK_ChildKubernetesMonitoredResources] PRIMARY KEY NONCLUSTERED ([ApplicationInstanceId], [MachineId], [SqlResourceKey]),
                CONSTRAINT [FK_ChildKubernetesMonitoredResources_ApplicationInstances_ApplicationInstanceId] FOREIGN KEY ([ApplicationInstanceId]) REFERENCES [Observability].[ApplicationInstances] ([Id]) ON DELETE NO ACTION
            );
            """);

        // Keyed by DesiredResourceId alone, so each desired resource has at most one applied row.
        // Unlike in the child table, Name, namespace, the group-version-kind parts and Id are
        // nullable here, so a row may lack them.
        commandExecutor.ExecuteNonQuery("""
            CREATE TABLE [Observability].[AppliedKubernetesMonitoredResources] (
                [DesiredResourceId] uniqueidentifier NOT NULL,
                [ApplicationInstanceId] uniqueidentifier NOT NULL,
                [MachineId] nvarchar(50) NOT NULL,
                [SyncStatus_SyncStatusCode] int NOT NULL,
                [SyncStatus_Message] nvarchar(max) NOT NULL,
                [Status_StatusCode] int NOT NULL,
                [Status_Message] nvarchar(max) NOT NULL,
                [LastUpdated] datetimeoffset NOT NULL,
                [DataVersion] rowversion NOT NULL,
                [AppliedKubernetesMonitoredResourceType] int NOT NULL,
                [Name] varchar(253) NULL,
                [KubernetesNamespace] varchar(253) NULL,
                [GroupVersionKind_Group] varchar(253) NULL,
                [GroupVersionKind_Version] varchar(253) NULL,
                [GroupVersionKind_Kind] varchar(253) NULL,
                [Id] uniqueidentifier NULL,
                CONSTRAINT [PK_AppliedKubernetesMonitoredResources] PRIMARY KEY ([DesiredResourceId]),
                CONSTRAINT [FK_AppliedKubernetesMonitoredResources_ApplicationInstances_ApplicationInstanceId] FOREIGN KEY ([ApplicationInstanceId]) REFERENCES [Observability].[ApplicationInstances] ([Id]) ON DELETE NO ACTION,
                CONSTRAINT [FK_AppliedKubernetesMonitoredResources_DesiredResources_DesiredResourceId] FOREIGN KEY ([DesiredResourceId]) REFERENCES [Observability].[DesiredResources] ([Id]) ON DELETE NO ACTION
            );
            """);

        // The clustered index groups child rows by application instance and machine, matching the
        // first two columns of the nonclustered primary key.
        commandExecutor.ExecuteNonQuery("""
            CREATE CLUSTERED INDEX [IX_ChildKubernetesMonitoredResources_ApplicationInstanceId_MachineId] ON [Observability].[ChildKubernetesMonitoredResources] ([ApplicationInstanceId], [MachineId]);
            """);
        
        // Indexes the foreign key column, so lookups by application instance, and the checks run
        // when ApplicationInstances rows are deleted, can seek instead of scan.
        commandExecutor.ExecuteNonQuery("""
            CREATE INDEX [IX_AppliedKubernetesMonitoredResources_ApplicationInstanceId] ON [Observability].[AppliedKubernetesMonitoredResources] ([ApplicationInstanceId]);
            """);
    }
}
