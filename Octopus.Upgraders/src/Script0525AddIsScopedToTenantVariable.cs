/*
 * Adds a non-null IsScoped flag to the TenantVariable table and sets it for each row that has at
 * least one TenantVariableScope entry.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0525AddIsScopedToTenantVariable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Set the value of IsScoped to 0 for non-scoped variables and 1 for scoped variables.
            commandExecutor.ExecuteNonQuery(@"alter table [dbo].[TenantVariable] ADD [IsScoped] bit not null constraint [DF_TenantVariable_IsScoped] default 0");
            // This runs after the column exists, because rows with no scope entry keep the
            // constraint's default of 0 and only the rows selected here become 1.
            var sql = @"update [dbo].[TenantVariable] set [IsScoped] = 1 where Id in (select TenantVariableId from [dbo].[TenantVariableScope])";
            commandExecutor.ExecuteNonQuery(sql);
        }
    }
}
