/*
 * Adds a required MachineId to ObservabilityAgent, linked to Machine with cascading delete and
 * indexed for lookups by machine.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0481AddMachineIdToObservabilityAgent : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Every existing row is deleted first, because a NOT NULL column with no default
            // cannot be added to a table that has rows. ON DELETE CASCADE then removes an agent
            // row whenever its Machine row is deleted.
            commandExecutor.ExecuteNonQuery(@"
                DELETE FROM [dbo].[ObservabilityAgent];
                ALTER TABLE [dbo].[ObservabilityAgent] ADD [MachineId] nvarchar(50) NOT NULL,
                    CONSTRAINT [FK_ObservabilityAgent_MachineId] FOREIGN KEY ([MachineId]) REFERENCES [dbo].[Machine] ([Id]) ON DELETE CASCADE;
                CREATE INDEX [IX_ObservabilityAgent_MachineId] ON [dbo].[ObservabilityAgent] ([MachineId]);
                ");
        }
    }
}
