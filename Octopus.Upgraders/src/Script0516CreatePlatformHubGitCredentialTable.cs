/*
 * Creates the GitCredential table in the PlatformHub schema, which must already exist, storing
 * each credential as JSON under a unique name.
 */
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0516CreatePlatformHubGitCredentialTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // DataVersion is a timestamp column that SQL Server updates on every write of the row.
        commandExecutor.ExecuteNonQuery(@"CREATE TABLE [PlatformHub].[GitCredential](
   [Id] [nvarchar](50) NOT NULL,
   [Name] [nvarchar](200) NOT NULL,
   [JSON] [nvarchar](max) NOT NULL,
   [DataVersion] [timestamp] NOT NULL,
   CONSTRAINT [PK_PlatformHubGitCredential_Id] PRIMARY KEY CLUSTERED ([Id] ASC),
   CONSTRAINT [UQ_PlatformHubGitCredentialUniqueName] UNIQUE NONCLUSTERED ([Name] ASC)
)");
    }
}
