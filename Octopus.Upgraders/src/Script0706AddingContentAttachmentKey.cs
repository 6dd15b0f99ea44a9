using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0706AddingContentAttachmentKey : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        /// <summary>
        /// Order matters here. ALTER COLUMN to NOT NULL fails if any row is still NULL, so the
        /// backfill from Id must run between adding the column and tightening it. New rows must
        /// then supply a key.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Add the col as nullable
            commandExecutor.ExecuteNonQuery("ALTER TABLE dbo.[Artifact] ADD [ContentAttachmentKey] NVARCHAR(50) NULL");

            // Migrate all existing rows to have a ContentAttachmentKey
            commandExecutor.ExecuteNonQuery("UPDATE dbo.[Artifact] set [ContentAttachmentKey] = [Id]");

            // Change the column to have the not-null constraint
            commandExecutor.ExecuteNonQuery("ALTER TABLE dbo.[Artifact] ALTER COLUMN [ContentAttachmentKey] NVARCHAR(50) NOT NULL");

            // Add the new index
            commandExecutor.ExecuteNonQuery("CREATE INDEX [IX_Artifact_ContentAttachmentKey] ON dbo.[Artifact] ([ContentAttachmentKey])");
        }
    }
}
