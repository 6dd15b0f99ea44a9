/*
 * Replaces the foreign keys from TenantProjectEnvironments and TenantTag to Tenant with keys of
 * the same names that have no ON DELETE clause, which in SQL Server means NO ACTION, so deleting a
 * tenant still referenced by those tables fails.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0579RemoveTenantCascadeDeletes : UpgradeScript
    {
        private const string DropForeignKeys = @"ALTER TABLE [dbo].[TenantProjectEnvironments] DROP CONSTRAINT [FK_TenantProjectEnvironments_TenantId]
ALTER TABLE [dbo].[TenantTag] DROP CONSTRAINT [FK_TenantTag_TenantId]";

        private const string CreateForeignKeys = @"ALTER TABLE [dbo].[TenantProjectEnvironments] WITH CHECK ADD CONSTRAINT [FK_TenantProjectEnvironments_TenantId] FOREIGN KEY([TenantId])
REFERENCES [dbo].[Tenant] ([Id])

ALTER TABLE [dbo].[TenantTag] WITH CHECK ADD CONSTRAINT [FK_TenantTag_TenantId] FOREIGN KEY([TenantId])
REFERENCES [dbo].[Tenant] ([Id])";

        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The drop must run first because the new constraints reuse the old names; WITH CHECK
            // makes the add verify existing rows, so any row whose TenantId has no matching Tenant
            // makes it fail.
            commandExecutor.ExecuteNonQuery(DropForeignKeys);
            commandExecutor.ExecuteNonQuery(CreateForeignKeys);
        }
    }
}
