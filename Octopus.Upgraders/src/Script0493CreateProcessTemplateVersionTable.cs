/*
 * Creates the ProcessTemplateVersion table in one SQL batch during the database upgrade.
 * UpgradeExportSet has an empty body, so export sets pass through unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0493CreateProcessTemplateVersionTable : UpgradeScript
{
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The unique constraint on ProcessTemplateSlug plus Version rejects a second row with the
        // same slug and version string. Id alone is the clustered primary key.
        commandExecutor.ExecuteNonQuery(@"
                CREATE TABLE [dbo].[ProcessTemplateVersion] 
                (
                    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_ProcessTemplateVersion_Id] PRIMARY KEY CLUSTERED,
                    [Name] [nvarchar](200) NOT NULL,
                    [ProcessTemplateSlug] [nvarchar](210) NOT NULL,
                    [GitRef] [nvarchar](500) NOT NULL,
                    [GitCommit] [nvarchar](100) NOT NULL,
                    [Version] [nvarchar](255) NOT NULL,
                    [PublishedDate] [datetimeoffset](7) NOT NULL,
                )
                
                ALTER TABLE [ProcessTemplateVersion] ADD CONSTRAINT [UQ_ProcessTemplateVersionVersionUniquePerProcessTemplateSlug] UNIQUE([ProcessTemplateSlug],[Version])
                ");
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }
}
