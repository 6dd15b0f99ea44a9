/*
 * Creates the ExcludedToggleTenant table, whose rows pair a toggle (FeatureId plus
 * DeploymentEnvironmentId) with a TenantId, keyed on all three columns so each pairing appears at
 * most once.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0460CreateExcludedToggleTenantTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(UpdateSchema);
    }

    /// <summary>
    /// Deleting a toggle cascades to its rows here, while a tenant that still has rows here cannot
    /// be deleted, since its foreign key has no cascade.
    /// </summary>
    private const string UpdateSchema = @"
CREATE TABLE [dbo].[ExcludedToggleTenant] (
    [FeatureId] [nvarchar](50) NOT NULL,
    [DeploymentEnvironmentId] [nvarchar](50) NOT NULL,
    [TenantId] [nvarchar](50) NOT NULL,
    CONSTRAINT [PK_ExcludedToggleTenant] PRIMARY KEY ([FeatureId], [DeploymentEnvironmentId], [TenantId]),
    CONSTRAINT [FK_ExcludedToggleTenant_Toggle] FOREIGN KEY ([FeatureId], [DeploymentEnvironmentId]) REFERENCES [dbo].[Toggle] ([FeatureId], [DeploymentEnvironmentId]) ON DELETE CASCADE,
    CONSTRAINT [FK_ExcludedToggleTenant_Tenant] FOREIGN KEY ([TenantId]) REFERENCES [dbo].[Tenant] ([Id])
)
";
}
