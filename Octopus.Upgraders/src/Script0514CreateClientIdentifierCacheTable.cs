/*
 * Creates the ClientIdentifierCache table, which holds one ClientIdentifier per space, project,
 * environment and optional tenant. Deleting a row in any of those parent tables cascades to the
 * cache.
 */
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0514CreateClientIdentifierCacheTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(UpdateSchema);
    }

    /// <summary>
    /// The parent tables must already exist for the foreign keys to be created. SQL Server treats
    /// NULLs as equal in a unique index, so a given space, project and environment can have only
    /// one row with a NULL TenantId, alongside any number of rows for distinct tenants.
    /// </summary>
    const string UpdateSchema =
        @"CREATE TABLE [dbo].[ClientIdentifierCache] (
    [Id]                [nvarchar](50) NOT NULL CONSTRAINT [PK_ClientIdentifierCache_Id] PRIMARY KEY CLUSTERED,
    [SpaceId]           [nvarchar](50) NOT NULL,
    [ProjectId]         [nvarchar](50) NOT NULL,
    [EnvironmentId]     [nvarchar](50) NOT NULL,
    [TenantId]          [nvarchar](50) NULL,
    [ClientIdentifier]  [nvarchar](max) NOT NULL,
    [Created]           [datetimeoffset](7) NOT NULL,
    CONSTRAINT [FK_ClientIdentifierCache_Space] FOREIGN KEY ([SpaceId]) REFERENCES [dbo].[Space] ([Id]) ON DELETE CASCADE,
    CONSTRAINT [FK_ClientIdentifierCache_Project] FOREIGN KEY ([ProjectId]) REFERENCES [dbo].[Project] ([Id]) ON DELETE CASCADE,
    CONSTRAINT [FK_ClientIdentifierCache_Environment] FOREIGN KEY ([EnvironmentId]) REFERENCES [dbo].[DeploymentEnvironment] ([Id]) ON DELETE CASCADE,
    CONSTRAINT [FK_ClientIdentifierCache_Tenant] FOREIGN KEY ([TenantId]) REFERENCES [dbo].[Tenant] ([Id]) ON DELETE CASCADE
)

CREATE UNIQUE INDEX [IX_ClientIdentifierCache_Space_Project_Environment_Tenant] ON [dbo].[ClientIdentifierCache] (
    [SpaceId],
    [ProjectId],
    [EnvironmentId],
    [TenantId]
)";
}
