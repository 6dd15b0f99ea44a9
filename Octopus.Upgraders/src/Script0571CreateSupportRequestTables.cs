/*
 * Creates two new tables, SupportRequest and SupportLinkPublishingSigningKey. Each has a string Id
 * clustered primary key, a timestamp DataVersion column and a LastModified column. The two CREATE
 * statements run one after the other and do not depend on each other. No existing table or export
 * data is changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    [UpgradeScript]
    public class Script0571CreateSupportRequestTables : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // We don't need to migrate the exported data
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // CcRecipients and AttachedFiles are the only nullable columns here. The SQL timestamp
            // type is rowversion: the server sets it on every insert and update, so writers never
            // supply DataVersion.
            commandExecutor.ExecuteNonQuery(@"
                CREATE TABLE [dbo].[SupportRequest] (
                    [Id] [nvarchar](50) NOT NULL,
                    [Subject] [nvarchar](500) NOT NULL,
                    [Description] [nvarchar](max) NOT NULL,
                    [Name] [nvarchar](200) NOT NULL,
                    [UserName] [nvarchar](200) NOT NULL,
                    [UserEmail] [nvarchar](200) NOT NULL,
                    [CcRecipients] [nvarchar](max) NULL,
                    [AttachedFiles] [nvarchar](max) NULL,
                    [DataVersion] [timestamp] NOT NULL,
                    [LastModified] [datetimeoffset](7) NOT NULL,
                    CONSTRAINT [PK_SupportRequest_Id] PRIMARY KEY CLUSTERED ([Id] ASC)
                )
            ");

            // The public and private keys are stored as raw varbinary bytes. RegistrationId and
            // Expired are nullable, so a row can exist with neither of them set.
            commandExecutor.ExecuteNonQuery(@"
                CREATE TABLE [dbo].[SupportLinkPublishingSigningKey] (
                    [Id] [nvarchar](50) NOT NULL,
                    [PublicKey] [varbinary](max) NOT NULL,
                    [PrivateKey] [varbinary](max) NOT NULL,
                    [RegistrationId] [nvarchar](50) NULL,
                    [Created] [datetimeoffset](7) NOT NULL,
                    [Expired] [datetimeoffset](7) NULL,
                    [DataVersion] [timestamp] NOT NULL,
                    [LastModified] [datetimeoffset](7) NOT NULL,
                    CONSTRAINT [PK_SupportLinkPublishingSigningKey_Id] PRIMARY KEY CLUSTERED ([Id] ASC)
                )
            ");
        }
    }
}
