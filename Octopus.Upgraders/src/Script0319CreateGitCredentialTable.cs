/*
 * Creates the GitCredential table, with one JSON document per credential scoped to a space, and
 * leaves the export set unchanged.
 */
using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0319CreateGitCredentialTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The unique constraint on Name and SpaceId lets two spaces use the same name but rejects
        // a duplicate name within one space. The SpaceId index serves lookups by space.
        // DataVersion is a rowversion that changes on every update.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[GitCredential] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_GitCredential_Id] PRIMARY KEY CLUSTERED,
    [Name] [nvarchar](200) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [DataVersion] [timestamp] NOT NULL,
    [SpaceId] [nvarchar](50) NOT NULL
)

CREATE NONCLUSTERED INDEX [IX_GitCredential_SpaceId] ON [dbo].[GitCredential]
(
	[SpaceId] ASC
)

ALTER TABLE [dbo].[GitCredential] ADD  CONSTRAINT [UQ_GitCredentialUniqueNamePerSpace] UNIQUE NONCLUSTERED 
(
	[Name] ASC,
	[SpaceId] ASC
)
");
    }
}
