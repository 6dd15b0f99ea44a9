/*
 * Rebuilds the LiveResources primary key as the composite ApplicationInstanceId, MachineId, Id.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0483AddApplicationInstanceIdToLiveResourcePKey : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The old key must be dropped before a new one with the same name can be added.
            // Re-adding it fails if any of the three columns is nullable or if a row repeats the
            // three values.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Observability].[LiveResources] DROP CONSTRAINT [PK_LiveResources];");
            // ApplicationInstanceId leads the new key, so the key's own index can serve lookups by
            // it, and the separate index is removed.
            commandExecutor.ExecuteNonQuery(@"DROP INDEX [IX_LiveResources_ApplicationInstanceId] ON [Observability].[LiveResources];");
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [Observability].[LiveResources] ADD CONSTRAINT [PK_LiveResources] PRIMARY KEY ([ApplicationInstanceId], [MachineId], [Id]);");
        }
    }
}
