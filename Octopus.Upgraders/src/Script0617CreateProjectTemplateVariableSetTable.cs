/*
 * Creates the ProjectTemplateVariableSet table in the PlatformHub schema, which holds one JSON
 * document per project template slug.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0617CreateProjectTemplateVariableSetTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // The PlatformHub schema and its tables are not exported/imported.
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The PlatformHub schema must already exist. The unique constraint on
            // ProjectTemplateSlug allows at most one row per slug. Version starts at 0 when no
            // value is given, and DataVersion is a rowversion that the server changes on every
            // write.
            commandExecutor.ExecuteNonQuery(@"CREATE TABLE [PlatformHub].[ProjectTemplateVariableSet] (
    [Id] [nvarchar](237) NOT NULL CONSTRAINT [PK_ProjectTemplateVariableSet_Id] PRIMARY KEY CLUSTERED,
    [ProjectTemplateSlug] [nvarchar](210) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [Version] [int] NOT NULL CONSTRAINT [DF_ProjectTemplateVariableSet_Version] DEFAULT (0),
    [DataVersion] [rowversion] NOT NULL,
    [LastModified] [datetimeoffset] NOT NULL,
    CONSTRAINT IX_ProjectTemplateVariableSet_ProjectTemplateSlug UNIQUE NONCLUSTERED (ProjectTemplateSlug)
)");
        }
    }
}
