/*
 * Creates the ProcessTemplateSpace table keyed by Id. A unique constraint on ProcessTemplateSlug
 * and SpaceId lets a slug repeat across spaces but appear only once within a space.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0503CreateProcessTemplateSpaceTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // DataVersion is a timestamp (rowversion) column, which SQL Server updates automatically
        // on every write to the row.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[ProcessTemplateSpace] 
(
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_ProcessTemplateSpace_Id] PRIMARY KEY CLUSTERED,
    [Name] [nvarchar](200) NOT NULL,
    [ProcessTemplateSlug] [nvarchar](50) NOT NULL,
    [SpaceId] [nvarchar](50) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)
                
ALTER TABLE [ProcessTemplateSpace] ADD CONSTRAINT [UQ_ProcessTemplateSpaceUniquePerProcessTemplateSlug] UNIQUE([ProcessTemplateSlug],[SpaceId])
                ");
    }
}
