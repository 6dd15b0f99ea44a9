/*
 * Creates the PlatformHub.GitHubAppConnection table keyed by Id, with at most one row per
 * InstallationId enforced by a unique constraint alongside a separate index on the same column.
 * Token and TokenExpiry are nullable, so a row may exist with no token stored, and DataVersion is
 * a timestamp column that SQL Server changes on every write.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0716CreatePlatformHubGitHubAppConnectionTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [PlatformHub].[GitHubAppConnection] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_PlatformHubGitHubAppConnection_Id] PRIMARY KEY CLUSTERED,
    [ExternalConnectionId] [nvarchar](50) NOT NULL,
    [InstallationId] [nvarchar](50) NOT NULL,
    [Token] [nvarchar](400) NULL,
    [TokenExpiry] [datetimeoffset](7) NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)

CREATE NONCLUSTERED INDEX [IX_PlatformHubGitHubAppConnection_InstallationId] ON [PlatformHub].[GitHubAppConnection] ([InstallationId] ASC)

ALTER TABLE [PlatformHub].[GitHubAppConnection] ADD  CONSTRAINT [UQ_PlatformHubGitHubAppConnectionUniquePerInstallation] UNIQUE NONCLUSTERED ([InstallationId] ASC)
");
    }
}
