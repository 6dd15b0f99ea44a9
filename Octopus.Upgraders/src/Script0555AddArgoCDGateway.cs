/*
 * Creates storage for Argo CD gateways: a main ArgoCDGateway table in which each row points at one
 * GrpcClient, plus two link tables that tie a gateway to deployment environments and to tenants.
 * The link tables are created after ArgoCDGateway because their foreign keys reference it, and
 * GrpcClient must already exist for the main table's key. The export-set hook is empty.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0555AddArgoCDGateway : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // GrpcClientId is required, so every gateway needs an existing GrpcClient row. Because
        // this key has no ON DELETE action, that GrpcClient row cannot be deleted while a gateway
        // still references it.
        commandExecutor.ExecuteNonQuery("CREATE TABLE [dbo].[ArgoCDGateway]\n" +
                                        "(\n" +
                                        "    [Id] NVARCHAR(50) NOT NULL CONSTRAINT [PK_ArgoCDGateway_Id] PRIMARY KEY CLUSTERED,\n" +
                                        "    [SpaceId] NVARCHAR(50) NOT NULL,\n" +
                                        "    [Name] NVARCHAR(200) NOT NULL,\n" +
                                        "    [GrpcClientId] UNIQUEIDENTIFIER NOT NULL,\n" +
                                        "    [LastModified] [datetimeoffset](7) NOT NULL,\n" +
                                        "    [DataVersion] [timestamp] NOT NULL\n" +
                                        "    CONSTRAINT [FK_ArgoCDGateway_GrpcClientId] FOREIGN KEY ([GrpcClientId]) REFERENCES [GrpcClient]([ClientId])\n" +
                                        ")");

        // The composite primary key lets a given environment be linked to a given gateway only
        // once. ON DELETE CASCADE removes the link row when either the gateway or the environment
        // is deleted.
        commandExecutor.ExecuteNonQuery("CREATE TABLE [dbo].[ArgoCDGatewayEnvironment]\n" +
                                        "(\n" +
                                        "    [ArgoCDGatewayId] NVARCHAR(50) NOT NULL,\n" +
                                        "    [DeploymentEnvironmentId] NVARCHAR(50) NOT NULL,\n" +
                                        "    CONSTRAINT [PK_ArgoCDGatewayEnvironment] PRIMARY KEY ([ArgoCDGatewayId], [DeploymentEnvironmentId]),\n" +
                                        "    CONSTRAINT [FK_ArgoCDGatewayEnvironment_ArgoCDGatewayId] FOREIGN KEY ([ArgoCDGatewayId]) REFERENCES [dbo].[ArgoCDGateway]([Id]) ON DELETE CASCADE,\n" +
                                        "    CONSTRAINT [FK_ArgoCDGatewayEnvironment_DeploymentEnvironmentId] FOREIGN KEY ([DeploymentEnvironmentId]) REFERENCES [dbo].[DeploymentEnvironment]([Id]) ON DELETE CASCADE\n" +
                                        ")");

        // Same rules for tenants: each gateway-tenant pair is stored at most once, and the pair
        // disappears when either side is deleted.
        commandExecutor.ExecuteNonQuery("CREATE TABLE [dbo].[ArgoCDGatewayTenant]\n" +
                                        "(\n" +
                                        "    [ArgoCDGatewayId] NVARCHAR(50) NOT NULL,\n" +
                                        "    [TenantId] NVARCHAR(50) NOT NULL,\n" +
                                        "    CONSTRAINT [PK_ArgoCDGatewayTenant] PRIMARY KEY ([ArgoCDGatewayId], [TenantId]),\n" +
                                        "    CONSTRAINT [FK_ArgoCDGatewayTenant_ArgoCDGatewayId] FOREIGN KEY ([ArgoCDGatewayId]) REFERENCES [dbo].[ArgoCDGateway]([Id]) ON DELETE CASCADE,\n" +
                                        "    CONSTRAINT [FK_ArgoCDGatewayTenant_TenantId] FOREIGN KEY ([TenantId]) REFERENCES [dbo].[Tenant]([Id]) ON DELETE CASCADE\n" +
                                        ")");

        // The primary key does not cover GrpcClientId, so this index lets a lookup from a
        // GrpcClient to its gateways avoid a full table scan.
        commandExecutor.ExecuteNonQuery(@"CREATE NONCLUSTERED INDEX [IX_ArgoCDGateway_GrpcClientId] ON [dbo].[ArgoCDGateway]([GrpcClientId])");
    }
}
