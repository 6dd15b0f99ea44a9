/*
 * Creates the Blob table, where each row holds an Id, a JSON document, an ExtensionId and BlobId
 * pair, and a binary payload. The export set is not changed.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0297CreateBlobTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // There are no migrations to apply
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The primary key on Id is nonclustered, which leaves the clustered index free to order
        // rows by ExtensionId and then BlobId. CREATE TABLE has no existence check, so it fails if
        // Blob already exists.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[Blob] (
    [Id] [nvarchar](50) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    [ExtensionId] [nvarchar](260) NOT NULL,
    [BlobId] [nvarchar](260) NOT NULL,
    [Blob] [varbinary](max) NOT NULL,
    CONSTRAINT [PK_Blob_Id] PRIMARY KEY NONCLUSTERED 
    (
        [Id] ASC
    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
)
CREATE CLUSTERED INDEX [IX_Blob_BlobId] ON [dbo].[Blob]
(
    [ExtensionId] ASC,
    [BlobId] ASC
)
            ");
    }
}
