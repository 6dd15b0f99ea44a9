/*
 * Replaces the ProcessTemplateVersion table with an empty new one. The new table has these columns
 * plus a rule that each template slug and version pair is unique.
 */
using System;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    [UpgradeScript]
    public class Script0571RecreateProcessTemplateVersionTable : UpgradeScript
    {
        /// <summary>
        /// Override the default behaviour to upgrade the ExportSet.
        /// </summary>
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // We don't need to migrate the exported data
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Dropping the table discards every existing row, and nothing is copied across. The
            // DROP fails if the table does not exist.
            commandExecutor.ExecuteNonQuery("DROP TABLE [dbo].[ProcessTemplateVersion]");
            // The constraint is added in the same batch, right after the CREATE. Because of it, a
            // given ProcessTemplate_Slug can appear with a given Version string only once. Slug
            // allows 210 characters, ten more than Name.
            commandExecutor.ExecuteNonQuery(@"CREATE TABLE [dbo].[ProcessTemplateVersion] 
(
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_ProcessTemplateVersion_Id] PRIMARY KEY CLUSTERED,
    [GitRef] [nvarchar](500) NOT NULL,
    [GitCommit] [nvarchar](100) NOT NULL,
    [Version] [nvarchar](255) NOT NULL,
    [IsPreRelease] BIT NOT NULL,
    [PublishedDate] [datetimeoffset](7) NOT NULL,
    [ProcessTemplate_Name] [nvarchar](200) NOT NULL,
    [ProcessTemplate_Slug] [nvarchar](210) NOT NULL,
    [ProcessTemplate_Description]   nvarchar(max) NULL,
    [ProcessTemplate_Icon_Id] NVARCHAR(50) NULL,
    [ProcessTemplate_Icon_Color] NVARCHAR(20) NULL,
    [ProcessTemplate_JSON] [nvarchar](max) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)

ALTER TABLE [ProcessTemplateVersion] ADD CONSTRAINT [UQ_ProcessTemplateVersionVersionUniquePerProcessTemplateSlug] UNIQUE([ProcessTemplate_Slug],[Version])");
        }
    }
}
