/*
 * Adds a non-null TenantCustomFieldValues text column to six tables in one batch. Existing rows,
 * and future rows that do not set the column, get N'||'.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0592AddTenantCustomFieldValuesToTables : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Each default constraint stays in place after the column is added, so inserts that omit
        // the column still succeed. Five tables are in dbo and Account is in the Space schema.
        // Each constraint name includes its table name, which keeps it unique within its schema.
        commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE dbo.Certificate ADD
	                TenantCustomFieldValues NVARCHAR(MAX) NOT NULL CONSTRAINT DF_Certificate_TenantCustomFieldValues DEFAULT N'||'

                ALTER TABLE dbo.DashboardConfiguration ADD
	                TenantCustomFieldValues NVARCHAR(MAX) NOT NULL CONSTRAINT DF_DashboardConfiguration_TenantCustomFieldValues DEFAULT N'||'

                ALTER TABLE dbo.InsightsReport ADD
	                TenantCustomFieldValues NVARCHAR(MAX) NOT NULL CONSTRAINT DF_InsightsReport_TenantCustomFieldValues DEFAULT N'||'

                ALTER TABLE dbo.Machine ADD
	                TenantCustomFieldValues NVARCHAR(MAX) NOT NULL CONSTRAINT DF_Machine_TenantCustomFieldValues DEFAULT N'||'

                ALTER TABLE [Space].Account ADD
	                TenantCustomFieldValues NVARCHAR(MAX) NOT NULL CONSTRAINT DF_Account_TenantCustomFieldValues DEFAULT N'||'

                ALTER TABLE dbo.Channel ADD
	                TenantCustomFieldValues NVARCHAR(MAX) NOT NULL CONSTRAINT DF_Channel_TenantCustomFieldValues DEFAULT N'||'
");
    }
}
