/*
 * Adds a non-null IsSystem bit column to dbo.TagSet.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0707AddIsSystemColumnToTagSet : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The named DEFAULT 0 is what lets a NOT NULL column be added to a populated table:
            // every existing tag set gets 0.
            commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE [dbo].[TagSet]
                ADD [IsSystem] BIT NOT NULL CONSTRAINT DF_TagSet_IsSystem DEFAULT 0
            ");
        }
    }
}
