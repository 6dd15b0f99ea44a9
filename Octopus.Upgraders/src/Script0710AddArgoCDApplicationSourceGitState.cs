/*
 * Creates the ArgoCDApplicationSourceGitState table, which holds one row per Argo CD application
 * source with the commit, deployment, changed files and Git sync status recorded for it.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    // ReSharper disable once InconsistentNaming
    public class Script0710AddArgoCDApplicationSourceGitState : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The composite primary key allows one row per application and source index. The first
            // foreign key requires that pair to exist in ArgoCDApplicationSource, where the index
            // column is named Index. The second ties the application id to ArgoCDApplication on
            // its own. DeploymentId has no foreign key. The 40-character SHA columns fit a
            // hexadecimal SHA-1 commit id. The file lists, the Octopus commit SHA and the sync
            // revision may all be NULL.
            commandExecutor.ExecuteNonQuery(@"
                CREATE TABLE [dbo].[ArgoCDApplicationSourceGitState] (
                    [ArgoCDApplicationId] [nvarchar](50) NOT NULL,
                    [ArgoCDApplicationSourceIndex] [int] NOT NULL,
                    [DeploymentId] [nvarchar](50) NOT NULL,
                    [CommitSha] [nvarchar](40) NOT NULL,
                    [ReplacedFiles] [nvarchar](max),
                    [PatchedFiles] [nvarchar](max),
                    [GitSyncStatus_StatusCode] [nvarchar](50) NOT NULL,
                    [GitSyncStatus_OctopusCommitSha] [nvarchar](40),
                    [GitSyncStatus_ArgoCDSyncRevision] [nvarchar](200),
                    CONSTRAINT PK_ArgoCDApplicationSourceGitState_ArgoCDApplicationId_ArgoCDApplicationSourceIndex PRIMARY KEY CLUSTERED ([ArgoCDApplicationId], [ArgoCDApplicationSourceIndex]),
                    CONSTRAINT [FK_ArgoCDApplicationSourceGitState_ArgoCDApplicationSource_ArgoCDApplicationId_ArgoCDApplicationSourceIndex] FOREIGN KEY ([ArgoCDApplicationId], [ArgoCDApplicationSourceIndex]) REFERENCES [dbo].[ArgoCDApplicationSource] ([ArgoCDApplicationId], [Index]),
                    CONSTRAINT [FK_ArgoCDApplicationSourceGitState_ArgoCDApplicationId] FOREIGN KEY ([ArgoCDApplicationId]) REFERENCES [dbo].[ArgoCDApplication] ([Id]),
                );
            ");

        }
    }
}
