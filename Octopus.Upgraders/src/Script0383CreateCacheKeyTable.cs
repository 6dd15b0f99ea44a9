/*
 * Creates the CacheKey table, then adds an index over CreatedAt and KeyId that includes Value.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0383CreateCacheKeyTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[CacheKey] (
    [Id]            NVARCHAR (50)     NOT NULL CONSTRAINT [PK_CacheKey_Id] PRIMARY KEY CLUSTERED,
    [KeyId]         NVARCHAR (50)     NOT NULL,
    [Value]         CHAR (32)         NOT NULL,
    [CreatedAt]     DATETIMEOFFSET (7) NOT NULL
)");
        // This runs as a second command, after the first has created the table. The descending
        // CreatedAt key puts the newest rows first, and including Value avoids a lookup back to
        // the table rows.
        commandExecutor.ExecuteNonQuery(@"
CREATE NONCLUSTERED INDEX [IX_CacheKey_Key_CreatedAt] ON [dbo].[CacheKey] (
    [CreatedAt] DESC,
    [KeyId] ASC
)
INCLUDE([Value])");
    }
}
