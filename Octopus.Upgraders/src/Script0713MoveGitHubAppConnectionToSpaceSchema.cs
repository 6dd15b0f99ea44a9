/*
 * Moves the GitHubAppConnection table from dbo into the Space schema, creating the schema if
 * needed. It then drops the table's SpaceId foreign key and renames its key, its unique constraint
 * and two indexes to match the new location.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0713MoveGitHubAppConnectionToSpaceSchema : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {

        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // CREATE SCHEMA has to be the only statement in its batch, so it is wrapped in EXEC
            // behind the existence check.
            commandExecutor.ExecuteNonQuery("IF SCHEMA_ID(N'Space') IS NULL EXEC(N'CREATE SCHEMA Space');");
            commandExecutor.ExecuteNonQuery("ALTER SCHEMA [Space] TRANSFER [dbo].[GitHubAppConnection];");

            commandExecutor.ExecuteNonQuery("ALTER TABLE [Space].[GitHubAppConnection] DROP CONSTRAINT [FK_GitHubAppConnection_SpaceId]");

            // The renames name objects through the Space schema, so they only resolve after the
            // transfer above. Indexes are addressed through their table.
            commandExecutor.ExecuteNonQuery("EXEC sp_rename N'Space.PK_GitHubAppConnection_Id', N'PK_SpaceGitHubAppConnection_Id', N'OBJECT'");
            commandExecutor.ExecuteNonQuery("EXEC sp_rename N'Space.UQ_GitHubAppConnectionUniquePerInstallationPerSpace', N'UQ_SpaceGitHubAppConnectionUniquePerInstallationPerSpace', N'OBJECT'");
            commandExecutor.ExecuteNonQuery("EXEC sp_rename N'Space.GitHubAppConnection.IX_GitHubConnection_InstallationId', N'IX_SpaceGitHubAppConnection_InstallationId', N'INDEX'");
            commandExecutor.ExecuteNonQuery("EXEC sp_rename N'Space.GitHubAppConnection.IX_GitHubConnection_SpaceId', N'IX_SpaceGitHubAppConnection_SpaceId', N'INDEX'");
        }
    }
}
