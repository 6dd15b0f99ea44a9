/*
 * Creates the ProjectTemplateVersion table in the PlatformHub schema, one row per published
 * version of a project template, and leaves export sets untouched.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0593AddProjectTemplateSnapshotTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        
    }  
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // CREATE TABLE fails if the PlatformHub schema does not already exist or the table is
        // already there.
        commandExecutor.ExecuteNonQuery(VersionTableSql);
    }
    
    /// <summary>
    /// [timestamp] is SQL Server's older name for rowversion and is filled automatically. The
    /// unique constraint allows each Version string only once per template slug, so a second insert
    /// of the same slug and version is rejected. The template's own fields are flattened into
    /// ProjectTemplate_ columns, and the full template is kept as JSON.
    /// </summary>
    const string VersionTableSql =
        @"CREATE TABLE [PlatformHub].[ProjectTemplateVersion] 
(
    [Id] [nvarchar](50) NOT NULL,
    [GitRef] [nvarchar](500) NOT NULL,
    [GitCommit] [nvarchar](100) NOT NULL,
    [Version] [nvarchar](255) NOT NULL,
    [PublishedDate] [datetimeoffset](7) NOT NULL,
    [ReleaseNotes] [nvarchar](max) NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL,
    [ProjectTemplate_Slug] [nvarchar](210) NOT NULL,
    [ProjectTemplate_Name] [nvarchar](200) NOT NULL,
    [ProjectTemplate_Description]   nvarchar(max) NULL,
    [ProjectTemplate_Icon_Id] NVARCHAR(50) NULL,
    [ProjectTemplate_Icon_Color] NVARCHAR(20) NULL,
    [ProjectTemplate_JSON] [nvarchar](max) NOT NULL,
    
    CONSTRAINT [PK_ProjectTemplateVersion_Id] PRIMARY KEY CLUSTERED ([Id]),
    CONSTRAINT [UQ_ProjectTemplateVersionVersionUniquePerProjectTemplateSlug] UNIQUE([ProjectTemplate_Slug], [Version])
)";
}
