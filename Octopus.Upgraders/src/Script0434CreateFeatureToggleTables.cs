/*
 * Creates four SQL Server tables that hold features and their per-environment toggles, in one
 * batch run from UpgradeSql. Exported data is not changed. A Feature row belongs to a space and a
 * project. Each Toggle row is keyed by feature plus environment. ToggleTenant and ToggleSegment
 * rows hang off a Toggle through that composite key. Deleting a Feature cascades to its Toggles
 * and then on to their tenant and segment rows. Tables are created in dependency order, since each
 * foreign key must reference a table created earlier in the batch.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0434CreateFeatureToggleTables : UpgradeScript
{
    /// <summary>
    /// The Toggle key (FeatureId, DeploymentEnvironmentId) allows one toggle per feature per
    /// environment. IsEnabled becomes 0 when an insert leaves it out. RolloutPercentage is the only
    /// nullable Toggle column. DataVersion is a timestamp column, which SQL Server fills itself and
    /// changes on every row update.
    /// </summary>
    private const string UpdateSchema = @"
CREATE TABLE [dbo].[Feature] (
    [Id]                [nvarchar](50) NOT NULL CONSTRAINT [PK_Feature_Id] PRIMARY KEY CLUSTERED,
    [SpaceId]           [nvarchar](50) NOT NULL,
    [ProjectId]         [nvarchar](50) NOT NULL,
    [Name]              [nvarchar](200) NOT NULL,
    [Slug]              [nvarchar](200) NOT NULL,
    [Description]       [nvarchar](1000) NULL,
    [LastModified]      [datetimeoffset](7) NOT NULL,
    [DataVersion]       [timestamp] NOT NULL,
    CONSTRAINT [FK_Feature_Space] FOREIGN KEY ([SpaceId]) REFERENCES [dbo].[Space] ([Id]),
    CONSTRAINT [FK_Feature_Project] FOREIGN KEY ([ProjectId]) REFERENCES [dbo].[Project] ([Id]) 
)

CREATE TABLE [dbo].[Toggle] (
    [FeatureId]                 [nvarchar](50) NOT NULL,
    [DeploymentEnvironmentId]   [nvarchar](50) NOT NULL,
    [IsEnabled]                 [bit] NOT NULL CONSTRAINT [DF_Toggle_IsEnabled] DEFAULT 0,
    [ToggleStrategy]            [nvarchar](50) NOT NULL,
    [TenantTargetingStrategy]   [nvarchar](50) NOT NULL,
    [RolloutPercentage]         INT NULL,
    CONSTRAINT [PK_Toggle] PRIMARY KEY ([FeatureId], [DeploymentEnvironmentId]),
    CONSTRAINT [FK_Toggle_DeploymentEnvironment] FOREIGN KEY ([DeploymentEnvironmentId]) REFERENCES [dbo].[DeploymentEnvironment] ([Id]),
    CONSTRAINT [FK_Toggle_Feature] FOREIGN KEY ([FeatureId]) REFERENCES [dbo].[Feature] ([Id]) ON DELETE CASCADE
)

CREATE TABLE [dbo].[ToggleTenant] (
    [FeatureId] [nvarchar](50) NOT NULL,
    [DeploymentEnvironmentId] [nvarchar](50) NOT NULL,
    [TenantId] [nvarchar](50) NOT NULL,
    CONSTRAINT [PK_ToggleTenant] PRIMARY KEY ([FeatureId], [DeploymentEnvironmentId], [TenantId]),
    CONSTRAINT [FK_ToggleTenant_Toggle] FOREIGN KEY ([FeatureId], [DeploymentEnvironmentId]) REFERENCES [dbo].[Toggle] ([FeatureId], [DeploymentEnvironmentId]) ON DELETE CASCADE,
    CONSTRAINT [FK_ToggleTenant_Tenant] FOREIGN KEY ([TenantId]) REFERENCES [dbo].[Tenant] ([Id])
)

CREATE TABLE [dbo].[ToggleSegment] (
    [FeatureId] [nvarchar](50) NOT NULL,
    [DeploymentEnvironmentId] [nvarchar](50) NOT NULL,
    [Segment] [nvarchar](200) NOT NULL,
    CONSTRAINT [PK_ToggleSegment] PRIMARY KEY ([FeatureId], [DeploymentEnvironmentId], [Segment]),
    CONSTRAINT [FK_ToggleSegment_Toggle] FOREIGN KEY ([FeatureId], [DeploymentEnvironmentId]) REFERENCES [dbo].[Toggle] ([FeatureId], [DeploymentEnvironmentId]) ON DELETE CASCADE
)";
    
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The batch has no existence checks, so the first CREATE TABLE fails if the Feature table
        // is already there.
        commandExecutor.ExecuteNonQuery(UpdateSchema);
    }
}
