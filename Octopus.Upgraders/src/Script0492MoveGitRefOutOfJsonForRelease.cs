/*
 * Copies each Release's VersionControlReference.GitRef out of its JSON into a new nullable GitRef
 * column; the JSON itself is not changed.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
// ReSharper disable once CheckNamespace
namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0492MoveGitRefOutOfJsonForRelease: UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // Adding the column in its own batch means it already exists when the UPDATE below is
            // compiled.
            commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE [dbo].[Release] ADD [GitRef] nvarchar(500) null;
            ");

            // The scalar subquery reads the path from each row's JSON, and rows whose JSON lacks
            // the path get NULL.
            commandExecutor.ExecuteNonQuery(@"
                UPDATE [dbo].[Release] SET [GitRef] = (SELECT [GitRef] FROM OPENJSON([JSON]) WITH ([GitRef] nvarchar(max) '$.VersionControlReference.GitRef'))
            ");
        }
    }
}
