/*
 * Removes the custom field schema in two stages: first the TenantCustomFieldValues columns on six
 * tables, then the four custom field tables with their keys and indexes. Every statement uses IF
 * EXISTS, so it does nothing when its object is already gone, and the script runs against
 * databases holding all, part or none of that schema. The tear-down order follows SQL Server's
 * dependency rules: foreign keys go before the keys they reference, and referencing tables go
 * before referenced ones. Export sets are left unchanged.
 */
using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0602RevertCustomFieldTables : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        //Used to do stuff when processing an export set
    }

    /// <summary>
    /// Column removal runs before the table drop, with a log line before each stage. The final
    /// message is reached only if neither stage throws.
    /// </summary>
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        log.LogInformation("Reverting custom field columns...");
        RemoveTenantCustomFieldValueColumns(commandExecutor, log);
        
        log.LogInformation("Reverting custom field tables...");
        DropCustomFieldTables(commandExecutor, log);
        
        log.LogInformation("Successfully reverted all custom field migrations.");
    }

    /// <summary>
    /// For each table the DF_ default constraint is dropped before its column, because SQL Server
    /// refuses to drop a column while a default constraint is still bound to it.
    /// </summary>
    private void RemoveTenantCustomFieldValueColumns(IDbCommandExecutor commandExecutor, IUpgradeLog log)

    {
        // All twelve statements go in one batch. Since each carries IF EXISTS, a table without the
        // column or constraint is skipped rather than failing the batch.
        commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE [Space].Account DROP CONSTRAINT IF EXISTS DF_Account_TenantCustomFieldValues;
                ALTER TABLE [Space].Account DROP COLUMN IF EXISTS TenantCustomFieldValues;

                ALTER TABLE dbo.Certificate DROP CONSTRAINT IF EXISTS DF_Certificate_TenantCustomFieldValues;
                ALTER TABLE dbo.Certificate DROP COLUMN IF EXISTS TenantCustomFieldValues;

                ALTER TABLE dbo.Channel DROP CONSTRAINT IF EXISTS DF_Channel_TenantCustomFieldValues;
                ALTER TABLE dbo.Channel DROP COLUMN IF EXISTS TenantCustomFieldValues;

                ALTER TABLE dbo.DashboardConfiguration DROP CONSTRAINT IF EXISTS DF_DashboardConfiguration_TenantCustomFieldValues;
                ALTER TABLE dbo.DashboardConfiguration DROP COLUMN IF EXISTS TenantCustomFieldValues;

                ALTER TABLE dbo.InsightsReport DROP CONSTRAINT IF EXISTS DF_InsightsReport_TenantCustomFieldValues;
                ALTER TABLE dbo.InsightsReport DROP COLUMN IF EXISTS TenantCustomFieldValues;

                ALTER TABLE dbo.Machine DROP CONSTRAINT IF EXISTS DF_Machine_TenantCustomFieldValues;
                ALTER TABLE dbo.Machine DROP COLUMN IF EXISTS TenantCustomFieldValues;
            ");
    }

    /// <summary>
    /// Tears the tables down in four batches, each relying on the one before: foreign keys, then
    /// indexes, then primary and unique keys, then the tables themselves.
    /// </summary>
    private void DropCustomFieldTables(IDbCommandExecutor commandExecutor, IUpgradeLog log)

    {
        // Foreign keys go first because SQL Server will not drop a primary key or a table that
        // another table's foreign key still references. CustomField and CustomFieldValue could not
        // be removed while these keys exist.
        commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE [dbo].[TenantCustomFieldValue] DROP CONSTRAINT IF EXISTS [FK_TenantCustomFieldValue_CustomField];
                ALTER TABLE [dbo].[TenantCustomFieldValue] DROP CONSTRAINT IF EXISTS [FK_TenantCustomFieldValue_CustomFieldValue];
                ALTER TABLE [dbo].[TenantCustomFieldValue] DROP CONSTRAINT IF EXISTS [FK_TenantCustomFieldValue_Tenant];

                ALTER TABLE [dbo].[EnvironmentCustomFieldValue] DROP CONSTRAINT IF EXISTS [FK_EnvironmentCustomFieldValue_CustomField];
                ALTER TABLE [dbo].[EnvironmentCustomFieldValue] DROP CONSTRAINT IF EXISTS [FK_EnvironmentCustomFieldValue_CustomFieldValue];
                ALTER TABLE [dbo].[EnvironmentCustomFieldValue] DROP CONSTRAINT IF EXISTS [FK_EnvironmentCustomFieldValue_DeploymentEnvironment];

                ALTER TABLE [dbo].[CustomFieldValue] DROP CONSTRAINT IF EXISTS [FK_CustomFieldValue_CustomField];
            ");

        // Named indexes are removed table by table, and IF EXISTS skips any index that is not
        // present.
        commandExecutor.ExecuteNonQuery(@"
                DROP INDEX IF EXISTS [IX_CustomField_SpaceId] ON [dbo].[CustomField];
                DROP INDEX IF EXISTS [IX_CustomField_SpaceId_Scope_Type] ON [dbo].[CustomField];
                DROP INDEX IF EXISTS [IX_CustomField_SpaceId_Scope] ON [dbo].[CustomField];
                DROP INDEX IF EXISTS [IX_CustomField_SpaceId_Type] ON [dbo].[CustomField];
                DROP INDEX IF EXISTS [IX_CustomField_SpaceDataVersion] ON [dbo].[CustomField];

                DROP INDEX IF EXISTS [IX_CustomFieldValue_CustomFieldId] ON [dbo].[CustomFieldValue];

                DROP INDEX IF EXISTS [IX_TenantCustomFieldValue_CustomFieldId] ON [dbo].[TenantCustomFieldValue];
                DROP INDEX IF EXISTS [IX_TenantCustomFieldValue_CustomFieldValueId] ON [dbo].[TenantCustomFieldValue];
                DROP INDEX IF EXISTS [IX_TenantCustomFieldValue_TenantId] ON [dbo].[TenantCustomFieldValue];
                DROP INDEX IF EXISTS [IX_TenantCustomFieldValue_TenantId_CustomFieldId] ON [dbo].[TenantCustomFieldValue];

                DROP INDEX IF EXISTS [IX_EnvironmentCustomFieldValue_CustomFieldId] ON [dbo].[EnvironmentCustomFieldValue];
                DROP INDEX IF EXISTS [IX_EnvironmentCustomFieldValue_CustomFieldValueId] ON [dbo].[EnvironmentCustomFieldValue];
                DROP INDEX IF EXISTS [IX_EnvironmentCustomFieldValue_EnvironmentId] ON [dbo].[EnvironmentCustomFieldValue];
                DROP INDEX IF EXISTS [IX_EnvironmentCustomFieldValue_EnvironmentId_CustomFieldId] ON [dbo].[EnvironmentCustomFieldValue];
            ");

        // The primary keys of CustomFieldValue and CustomField can be dropped only now that the
        // first batch has removed the foreign keys referencing them. UQ_CustomFieldNamePerSpace is
        // dropped in the same batch.
        commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE [dbo].[CustomField] DROP CONSTRAINT IF EXISTS [UQ_CustomFieldNamePerSpace];
                ALTER TABLE [dbo].[TenantCustomFieldValue] DROP CONSTRAINT IF EXISTS [PK_TenantCustomFieldValue];
                ALTER TABLE [dbo].[EnvironmentCustomFieldValue] DROP CONSTRAINT IF EXISTS [PK_EnvironmentCustomFieldValue];
                ALTER TABLE [dbo].[CustomFieldValue] DROP CONSTRAINT IF EXISTS [PK_CustomFieldValue];
                ALTER TABLE [dbo].[CustomField] DROP CONSTRAINT IF EXISTS [PK_CustomField];
            ");

        // The two value tables are dropped first, then CustomFieldValue, then CustomField, which
        // the others point to.
        commandExecutor.ExecuteNonQuery(@"
                DROP TABLE IF EXISTS [dbo].[TenantCustomFieldValue];
                DROP TABLE IF EXISTS [dbo].[EnvironmentCustomFieldValue];
                DROP TABLE IF EXISTS [dbo].[CustomFieldValue];
                DROP TABLE IF EXISTS [dbo].[CustomField];
            ");
    }
}
