/*
 * Creates the GitRepositoryReferenceCacheHighWatermark table with a fixed-width Id and hash and a
 * timestamp of the last update. Export sets are not changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0385CreateGitRepositoryReferenceCacheHighWatermarkTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
        
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // CHAR columns are fixed-length, so shorter values are padded with trailing spaces.
            // Unlike most tables here, this one has no JSON or DataVersion column.
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[GitRepositoryReferenceCacheHighWatermark] (
    [Id]                CHAR (28)         NOT NULL CONSTRAINT [PK_GitRepositoryReferenceCacheHighWatermark_Id] PRIMARY KEY CLUSTERED,
    [ReferenceHash]     CHAR (44)         NOT NULL,
    [LastUpdated]       DATETIMEOFFSET (7) NOT NULL
)");
        }
    }
}
