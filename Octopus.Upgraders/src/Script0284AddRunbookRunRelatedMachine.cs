/*
 * Creates the RunbookRunRelatedMachine table, which links a runbook run to machine ids;
 * UpgradeExportSet does nothing, so export sets are left unchanged and only the database gains the
 * table.
 */
#nullable enable
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0284AddRunbookRunRelatedMachine : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The cascading foreign key deletes link rows together with their RunbookRun row, while
        // MachineId has no foreign key. The index on MachineId includes RunbookRunId, so finding
        // the runs for a machine can be answered from the index alone.
        commandExecutor.ExecuteNonQuery(@"
                CREATE TABLE [dbo].RunbookRunRelatedMachine (
                    [Id] int IDENTITY(1,1) NOT NULL CONSTRAINT [PK_RunbookRunRelatedMachine_Id] PRIMARY KEY CLUSTERED,
                    [RunbookRunId] nvarchar(50) NOT NULL CONSTRAINT [FK_RunbookRunRelatedMachine_RunbookRunId] FOREIGN KEY(RunbookRunId) REFERENCES [dbo].RunbookRun ([Id]) ON DELETE CASCADE,
                    [MachineId] NVARCHAR(50) NOT NULL
                    )

                CREATE NONCLUSTERED INDEX [IX_RunbookRunRelatedMachine_RunbookRun_Machine] ON [dbo].[RunbookRunRelatedMachine]
                (
	                [MachineId] ASC
                ) INCLUDE ([RunbookRunId])
            ");
    }
}
