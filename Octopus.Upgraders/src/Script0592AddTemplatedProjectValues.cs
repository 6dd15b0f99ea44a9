/*
 * Creates the TemplatedProjectValues table, which stores a JSON document per row keyed by Id and
 * scoped by project and space, and then indexes it.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0592AddTemplatedProjectValues : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // DataVersion is a timestamp (rowversion) column, so SQL Server sets it and changes it on
        // every insert and update.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [dbo].[TemplatedProjectValues]
(
    [Id] [nvarchar](50) NOT NULL,
    [ProjectId] [nvarchar](50) NOT NULL,
    [SpaceId] [nvarchar](50) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [DataVersion] [timestamp] NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL
)");
        // Id becomes the clustered key, so rows are stored in Id order.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[TemplatedProjectValues] ADD CONSTRAINT [PK_TemplatedProjectValues_Id] PRIMARY KEY CLUSTERED ([Id]);");
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_TemplatedProjectValues_ProjectId] ON [dbo].[TemplatedProjectValues] ([ProjectId]);");
        commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_TemplatedProjectValues_SpaceId] ON [dbo].[TemplatedProjectValues] ([SpaceId]);");
    }
}
