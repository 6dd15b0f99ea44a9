/*
 * Creates two tables: ArgoCDApplication, which belongs to an existing ArgoCDGateway row, and
 * ArgoCDApplicationSource, which belongs to an application and can optionally point to a project,
 * environment and tenant. The application table is created first because the source table's
 * foreign key references it. The export-set hook does nothing.
 */
using System.Diagnostics.CodeAnalysis;
using DbUp;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

[SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Matching Octopus naming convections")]
public class Script0570AddArgoCDApplications : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Deleting a gateway deletes its applications through ON DELETE CASCADE. DataVersion is a
        // timestamp (rowversion) column that SQL Server sets itself on every insert and update, so
        // callers never supply it.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [dbo].[ArgoCDApplication]
(
    [Id] NVARCHAR(50) NOT NULL CONSTRAINT [PK_ArgoCDApplication_Id] PRIMARY KEY CLUSTERED,
    [SpaceId] NVARCHAR(50) NOT NULL,
    [Name] NVARCHAR(200) NOT NULL,
    [ArgoCDGatewayId] NVARCHAR(50) NOT NULL,
    [ProjectName] NVARCHAR(200) NOT NULL,
    [Annotations] NVARCHAR(MAX) NULL,
    [SyncStatusCode] NVARCHAR(50) NOT NULL,
    [HealthStatusCode] NVARCHAR(50) NOT NULL,
    [LastSyncTimestamp] [datetimeoffset](7) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL,
    CONSTRAINT [FK_ArgoCDApplication_ArgoCDGatewayId] FOREIGN KEY ([ArgoCDGatewayId]) REFERENCES [dbo].[ArgoCDGateway]([Id]) ON DELETE CASCADE
)");
        // Deleting an application cascades to its sources. Deleting a referenced project,
        // environment or tenant only sets that column to NULL, which requires those three columns
        // to allow NULL.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [dbo].[ArgoCDApplicationSource]
(
    [Id] NVARCHAR(50) NOT NULL CONSTRAINT [PK_ArgoCDApplicationSource_Id] PRIMARY KEY CLUSTERED,
    [ProjectId] NVARCHAR(50) NULL,
    [EnvironmentId] NVARCHAR(50) NULL,
    [TenantId] NVARCHAR(50) NULL,
    [Name] NVARCHAR(200) NOT NULL,
    [ArgoCDApplicationId] NVARCHAR(50) NOT NULL,
    [RepositoryUrl] NVARCHAR(200) NOT NULL,
    [Path] NVARCHAR(200) NOT NULL,
    [TargetRevision] NVARCHAR(200) NOT NULL,
    [Ref] NVARCHAR(200) NOT NULL,
    CONSTRAINT [FK_ArgoCDApplicationSource_ArgoCDApplicationId] FOREIGN KEY ([ArgoCDApplicationId]) REFERENCES [dbo].[ArgoCDApplication]([Id]) ON DELETE CASCADE,
    CONSTRAINT [FK_ArgoCDApplicationSource_ProjectId] FOREIGN KEY ([ProjectId]) REFERENCES [dbo].[Project]([Id]) ON DELETE SET NULL,
    CONSTRAINT [FK_ArgoCDApplicationSource_EnvironmentId] FOREIGN KEY ([EnvironmentId]) REFERENCES [dbo].[DeploymentEnvironment]([Id]) ON DELETE SET NULL,
    CONSTRAINT [FK_ArgoCDApplicationSource_TenantId] FOREIGN KEY ([TenantId]) REFERENCES [dbo].[Tenant]([Id]) ON DELETE SET NULL,
)");
    }
}
