/*
 * Adds a MachineName column to KubernetesResourceManifest in three steps: add it nullable, fill
 * every row, then make it NOT NULL.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0536AddMachineNameToKubernetesResourceManifest : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Added as NULL first because existing rows have no value yet; a NOT NULL column
            // without a default cannot be added to a non-empty table.
            commandExecutor.ExecuteNonQuery(@"    alter table [dbo].[KubernetesResourceManifest]
    ADD [MachineName] nvarchar(200) NULL");

            InjectKnownMachineNames(commandExecutor, log);

            commandExecutor.ExecuteNonQuery(@"    alter table [dbo].[KubernetesResourceManifest]
    alter column [MachineName] nvarchar(200) NOT NULL");
        }

        void InjectKnownMachineNames(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // MachineId is looked up in Machine, then in Worker, then falls back to the
            // placeholder, so no row stays NULL and the later NOT NULL change succeeds.
            commandExecutor.ExecuteNonQuery(@"UPDATE [dbo].[KubernetesResourceManifest]
SET MachineName = COALESCE(
    (Select Name From [dbo].[Machine] where Id = [dbo].[KubernetesResourceManifest].MachineId),
    (Select Name From  [dbo].[Worker] where Id = [dbo].[KubernetesResourceManifest].MachineId),
    '<unknown machine>');");
        }
    }
}
