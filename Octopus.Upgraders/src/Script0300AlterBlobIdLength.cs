/*
 * Changes BlobId and ExtensionId on the Blob table to nvarchar(50) NOT NULL and rebuilds their
 * index. The export set is left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0300AlterBlobIdLength : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // SQL Server refuses to alter a column that an index uses, so the index is dropped first.
        // It is then recreated as unique clustered on (ExtensionId, BlobId).
        commandExecutor.ExecuteNonQuery(
            @"
DROP INDEX [dbo].[Blob].[IX_Blob_BlobId]

ALTER TABLE [dbo].[Blob] ALTER COLUMN [BlobId] [nvarchar](50) NOT NULL
ALTER TABLE [dbo].[Blob] ALTER COLUMN [ExtensionId] [nvarchar](50) NOT NULL

CREATE UNIQUE CLUSTERED INDEX [IX_Blob_BlobId] ON [dbo].[Blob]
(
    [ExtensionId] ASC,
    [BlobId] ASC
)
            ");
    }
}
