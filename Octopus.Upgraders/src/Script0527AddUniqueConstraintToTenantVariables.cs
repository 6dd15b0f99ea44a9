/*
 * Adds a filtered unique index on TenantId and VariableTemplateId for unscoped rows, so each
 * tenant has at most one unscoped value per template.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0527AddUniqueConstraintToTenantVariables : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        /// <summary>
        /// Creating the index fails if unscoped duplicates still exist, so the rows that
        /// Script0526RemoveDuplicateTenantVariables deletes must already be gone.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The unique constraint will only apply to non-scoped tenant variables.
            commandExecutor.ExecuteNonQuery("CREATE UNIQUE NONCLUSTERED INDEX FI_TenantVariable ON [dbo].[TenantVariable] (TenantId, VariableTemplateId) WHERE IsScoped = 0");
        }
    }
}
