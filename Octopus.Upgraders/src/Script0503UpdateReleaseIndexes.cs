/*
 * Rebuilds two Release indexes so that each leads with SpaceId. The old
 * ProjectId_Version_Assembled index is dropped and replaced by
 * SpaceId_ProjectId_Version_Assembled. Then SpaceId_ProjectId_ChannelId_Assembled is dropped if
 * present and created again with GitRef among its included columns.
 */
using System;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0503UpdateReleaseIndexes : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery($"DROP INDEX IF EXISTS [IX_Release_ProjectId_Version_Assembled] ON [dbo].[Release]");

        // Assembled is sorted descending, so within a space, project and version the newest rows
        // come first. The INCLUDE columns let queries read ChannelId and the snapshot ids from the
        // index without going to the table.
        commandExecutor.ExecuteNonQuery(
            $"""
             CREATE NONCLUSTERED INDEX IX_Release_SpaceId_ProjectId_Version_Assembled ON Release
             (
              	[SpaceId],
             	[ProjectId],
             	[Version],
             	[Assembled] DESC
             )
             INCLUDE
             (
             	[ChannelId],
             	[ProjectVariableSetSnapshotId],
             	[ProjectDeploymentProcessSnapshotId]
             )
             """);

        // This drops the index by the same name the next statement creates, so that CREATE cannot
        // fail on an index that already exists.
        commandExecutor.ExecuteNonQuery($"DROP INDEX IF EXISTS [IX_Release_SpaceId_ProjectId_ChannelId_Assembled] ON [dbo].[Release]");

        commandExecutor.ExecuteNonQuery($"""
                                         CREATE NONCLUSTERED INDEX IX_Release_SpaceId_ProjectId_ChannelId_Assembled ON Release
                                         (
                                         	[SpaceId],
                                         	[ProjectId],
                                         	[ChannelId],
                                         	[Assembled] DESC
                                         )
                                         INCLUDE
                                         (
                                         	[Version],
                                         	[ProjectVariableSetSnapshotId],
                                         	[ProjectDeploymentProcessSnapshotId],
                                         	[GitRef]
                                         )
                                         """);
    }
}
