/*
 * Creates the FeatureTogglePublishingSigningKey table, which stores public and private key bytes
 * per string Id with created, expiry and last-modified times; the export set step does nothing.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

// ReSharper disable once CheckNamespace
namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0490CreateFeatureTogglePublishingSigningKeyTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // Expired is the only nullable time column, so a key that has not expired has NULL
            // there. DataVersion is a timestamp (rowversion) column, and SQL Server updates it on
            // every change to the row.
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[FeatureTogglePublishingSigningKey] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_FeatureTogglePublishingSigningKey_Id] PRIMARY KEY CLUSTERED,
    [PublicKey] [varbinary](max) NOT NULL,
    [PrivateKey] [varbinary](max) NOT NULL,
    [Created] [datetimeoffset](7) NOT NULL,
    [Expired] [datetimeoffset](7) NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)
            ");
        }
    }
}
