/*
 * Adds the PlatformHub.ProcessTemplateSensitiveParameterValue table and its unique constraint in
 * one batch; export sets are left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0702CreateProcessTemplateSensitiveParameterValueTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // OclIdentifier alone is the clustered primary key. The unique constraint on slug plus
            // identifier is backed by an index whose leading column is ProcessTemplateSlug.
            // DataVersion is a timestamp the server sets on each write.
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [PlatformHub].[ProcessTemplateSensitiveParameterValue]
(
    [OclIdentifier] [uniqueidentifier] NOT NULL CONSTRAINT [PK_ProcessTemplateSensitiveParameterValue_OclIdentifier] PRIMARY KEY CLUSTERED,
    [ProcessTemplateSlug] [nvarchar](255) NOT NULL,
    [Value] [nvarchar](max) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)
ALTER TABLE [PlatformHub].[ProcessTemplateSensitiveParameterValue]
    ADD CONSTRAINT [UQ_ProcessTemplateSensitiveParameterValue_Slug_OclIdentifier]
    UNIQUE([ProcessTemplateSlug], [OclIdentifier])
            ");
        }
    }
}
