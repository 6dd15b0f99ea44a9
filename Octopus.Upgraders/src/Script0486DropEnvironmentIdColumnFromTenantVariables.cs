/*
 * Removes the EnvironmentId column from the TenantVariable table, whose values
 * Script0485AddScopeToTenantVariables copies into EnvironmentIds; export sets are left as they
 * are.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

[UpgradeScript(4, 8, ReleasedVersion = "2026.2.34424")]
class Script0486DropEnvironmentIdColumnFromTenantVariables : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // SQL Server refuses to drop a column that a constraint still references, so the unique
        // constraint is removed before the column.
        commandExecutor.ExecuteNonQuery(
            $$"""
              ALTER TABLE [dbo].TenantVariable DROP CONSTRAINT [UQ_TenantVariable]
              """);
        
        commandExecutor.ExecuteNonQuery(
            $$"""
              ALTER TABLE [dbo].TenantVariable DROP COLUMN [EnvironmentId]
              """);
    }
}
