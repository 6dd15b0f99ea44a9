/*
 * Creates the ServiceAccountOidcIdentity table, which links a service account to an issuer and
 * subject pair under a name. Export sets are not changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0386CreateServiceAccountOidcIdentityTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
        
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // DiscoveryUrl is the only nullable column, and Script0393 later drops it. DataVersion
            // is a SQL Server rowversion that the database sets itself on each insert and update.
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[ServiceAccountOidcIdentity] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_ServiceAccountOidcIdentity_Id] PRIMARY KEY CLUSTERED,
    [ServiceAccountId] [nvarchar](50) NOT NULL,
    [Name] [nvarchar](200) NOT NULL,
    [Issuer] [nvarchar](max) NOT NULL,
    [Subject] [nvarchar](max) NOT NULL,
    [DiscoveryUrl] [nvarchar](max) NULL,
    [LastModified] [datetimeoffset](7) NOT NULL,
    [DataVersion] [timestamp] NOT NULL
)
            ");
        }
    }
}
