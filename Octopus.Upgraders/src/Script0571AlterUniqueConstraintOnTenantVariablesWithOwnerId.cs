/*
 * Rebuilds the FI_TenantVariable filtered unique index so that, for unscoped rows, each TenantId,
 * OwnerId and VariableTemplateId combination appears at most once. Exported data is left as is.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    [UpgradeScript]
    public class Script0571AlterUniqueConstraintOnTenantVariablesWithOwnerId : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // We don't need to migrate the exported data
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // DROP_EXISTING replaces the named index in one statement and needs it to exist
            // already. Duplicate unscoped rows under the new key make the statement fail.
            commandExecutor.ExecuteNonQuery(@"CREATE UNIQUE NONCLUSTERED INDEX FI_TenantVariable ON [dbo].[TenantVariable] (TenantId, OwnerId, VariableTemplateId) WHERE IsScoped = 0 WITH(DROP_EXISTING = ON)");
        }
    }
}
