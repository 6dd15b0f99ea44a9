/*
 * Creates the SampleProject table, which attaches JSON data to an existing project within a space.
 * Export sets are not changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0388CreateSampleProjectTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The foreign key requires the Project table to exist and each ProjectId to match a
        // project. ON DELETE CASCADE removes a project's SampleProject rows when that project is
        // deleted.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[SampleProject] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_SampleProject_Id] PRIMARY KEY CLUSTERED,
    [SpaceId] [nvarchar](50) NOT NULL,
    [ProjectId] [nvarchar](50) NOT NULL CONSTRAINT FK_SampleProject_ProjectId FOREIGN KEY (ProjectId) REFERENCES [Project](Id) ON DELETE CASCADE,
    [JSON] [nvarchar](max) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)
            ");
    }
}
