/*
 * Creates a DistributedCache table keyed by a string, with a binary value and expiry columns, plus
 * an index on expiry time.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0613CreateDistributedCacheTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(
        IDbCommandExecutor commandExecutor,
        IUpgradeLog log)
    {
        // Id uses a case-sensitive collation, so keys that differ only in case are separate rows.
        // At 449 characters of nvarchar the key is at most 898 bytes, inside SQL Server's 900-byte
        // clustered key limit. TrimStart removes the leading line break of the verbatim string.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[DistributedCache] (
    [Id] [nvarchar](449) COLLATE SQL_Latin1_General_CP1_CS_AS NOT NULL CONSTRAINT [PK_DistributedCache_Id] PRIMARY KEY CLUSTERED,
    [Value] [varbinary](max) NOT NULL,
    [ExpiresAtTime] [datetimeoffset](7) NOT NULL,
    [SlidingExpirationInSeconds] [bigint] NULL,
    [AbsoluteExpiration] [datetimeoffset](7) NULL
)

CREATE NONCLUSTERED INDEX [IX_DistributedCache_ExpiresAtTime] ON [dbo].[DistributedCache] (
    [ExpiresAtTime] ASC
)".TrimStart('\r', '\n'));
    }
}
