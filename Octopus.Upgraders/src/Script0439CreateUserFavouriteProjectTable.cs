/*
 * Creates UserFavouriteProject, which records the projects each user has marked as favourites, and
 * adds an index on (UserId, ProjectId).
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0439CreateUserFavouriteProjectTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The UNIQUE constraint lets a user favourite a given project only once. Deleting the user
        // or the project cascades to remove the favourite. SpaceId has no foreign key.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[UserFavouriteProject] (
    [Id]                [nvarchar](50) NOT NULL CONSTRAINT [PK_UserFavouriteProject_Id] PRIMARY KEY CLUSTERED,
    [SpaceId]           [nvarchar](50) NOT NULL,
    [UserId]            [nvarchar](50) NOT NULL,
    [ProjectId]         [nvarchar](50) NOT NULL,
    [LastModified]      [datetimeoffset](7) NOT NULL,
    [DataVersion]       [timestamp] NOT NULL,
    CONSTRAINT [FK_UserFavouriteProject_UserId] FOREIGN KEY ([UserId]) REFERENCES [dbo].[User] ([Id]) ON DELETE CASCADE,
    CONSTRAINT [FK_UserFavouriteProject_ProjectId] FOREIGN KEY ([ProjectId]) REFERENCES [dbo].[Project] ([Id]) ON DELETE CASCADE,
    CONSTRAINT [UQ_UserFavouriteProject_UserIdProjectIdUnique] UNIQUE([UserId], [ProjectId])
)");

        // Run as a second command, after the table exists.
        commandExecutor.ExecuteNonQuery(@"
CREATE NONCLUSTERED INDEX [IX_UserFavouriteProject_UserId_ProjectId] ON [dbo].[UserFavouriteProject] (
    [UserId] ASC,
    [ProjectId] ASC
)");
    }
}
