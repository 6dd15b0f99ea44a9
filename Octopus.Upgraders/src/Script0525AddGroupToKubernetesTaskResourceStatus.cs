/*
 * Adds a nullable Group column of up to 253 characters to the KubernetesTaskResourceStatus table,
 * and leaves the export set unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0525AddGroupToKubernetesTaskResourceStatus : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The column is nullable, so existing rows take NULL and no default is needed.
            commandExecutor.ExecuteNonQuery(
                @"    alter table [dbo].[KubernetesTaskResourceStatus]
    ADD [Group] nvarchar(253) null");
        }
    }
}
