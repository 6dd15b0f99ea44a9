/*
 * Schema-only upgrade step that adds one nonclustered index to DeploymentHistory and one to
 * RunbookRunHistory, and leaves the export set untouched.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0554AddIndexToDeploymentAndRunbookRunTables : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Column order matters: the index can seek on SpaceId, then ProjectId, then TaskState,
        // with CompletedTime last so it can be ranged or ordered within those. The embedded
        // newlines and spaces are only whitespace to SQL.
        commandExecutor.ExecuteNonQuery(
            "\n                CREATE NONCLUSTERED INDEX [IX_DeploymentHistory_SpaceId_ProjectId_TaskState_CompletedTime] " +
            "\n                ON [dbo].[DeploymentHistory] ([SpaceId], [ProjectId], [TaskState], [CompletedTime])" +
            "\n            ");

        // Same layout as the index above, with RunbookId inserted after ProjectId.
        commandExecutor.ExecuteNonQuery(
            "\n                CREATE NONCLUSTERED INDEX [IXRunbookRunHistory_SpaceId_ProjectId_RunbookId_TaskState_CompletedTime] " +
            "\n                ON [dbo].[RunbookRunHistory] ([SpaceId], [ProjectId], [RunbookId], [TaskState], [CompletedTime])" +
            "\n            ");
    }
}
