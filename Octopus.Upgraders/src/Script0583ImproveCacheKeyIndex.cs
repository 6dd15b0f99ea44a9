/*
 * Rebuilds the CacheKey index on KeyId with CreatedAt descending and Value included, so the newest
 * value for a key can be read from the index alone. DROP INDEX IF EXISTS removes the old index of
 * the same name first.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0583ImproveCacheKeyIndex : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(
                @"DROP INDEX IF EXISTS [IX_CacheKey_Key_CreatedAt] ON [dbo].[CacheKey];
CREATE NONCLUSTERED INDEX [IX_CacheKey_Key_CreatedAt] ON [dbo].[CacheKey] (
    [KeyId] ASC,
    [CreatedAt] DESC
)
INCLUDE([Value])");
        }
    }
}
