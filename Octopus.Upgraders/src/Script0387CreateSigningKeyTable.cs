/*
 * Creates the SigningKey table, which holds a public and private key pair as binary data with
 * creation and modification times. Export sets are not changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0387CreateSigningKeyTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
        
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Both key columns are varbinary(max) and NOT NULL, so every row must carry both keys.
            // DataVersion is a rowversion that SQL Server maintains itself.
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[SigningKey] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_SigningKey_Id] PRIMARY KEY CLUSTERED,
    [PublicKey] [varbinary](max) NOT NULL,
    [PrivateKey] [varbinary](max) NOT NULL,
    [Created] [datetimeoffset](7) NOT NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)
            ");
        }
    }
}
