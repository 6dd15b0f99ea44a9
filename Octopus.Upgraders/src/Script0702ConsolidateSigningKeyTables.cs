/*
 * Merges two signing-key tables into one new RegisteredSigningKey table, marks each copied row
 * with the system it came from, then drops the old tables. UpgradeSql runs five statements in a
 * fixed order: create the table, copy the feature-toggle keys, copy the support-link keys, then
 * drop both source tables. The export-set step does nothing.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0702ConsolidateSigningKeyTables : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // DataVersion is a timestamp (rowversion) column that SQL Server fills itself, which
            // is why both INSERTs below leave it out of their column lists. Id is the clustered
            // primary key.
            commandExecutor.ExecuteNonQuery(@"
                CREATE TABLE [dbo].[RegisteredSigningKey] (
                    [Id] [nvarchar](50) NOT NULL,
                    [PublicKey] [varbinary](max) NOT NULL,
                    [PrivateKey] [varbinary](max) NOT NULL,
                    [RegistrationId] [nvarchar](50) NULL,
                    [System] [nvarchar](50) NOT NULL,
                    [Created] [datetimeoffset](7) NOT NULL,
                    [Expired] [datetimeoffset](7) NULL,
                    [DataVersion] [timestamp] NOT NULL,
                    [LastModified] [datetimeoffset](7) NOT NULL,
                    CONSTRAINT [PK_RegisteredSigningKey_Id] PRIMARY KEY CLUSTERED ([Id] ASC)
                )
            ");

            // The literal 'FeatureToggles' fills the NOT NULL System column, which the source
            // table does not supply. Ids are copied unchanged, so an Id present in both source
            // tables would break the primary key on the second insert and fail the step.
            commandExecutor.ExecuteNonQuery(@"
                INSERT INTO [dbo].[RegisteredSigningKey]
                    ([Id], [PublicKey], [PrivateKey], [RegistrationId], [System], [Created], [Expired], [LastModified])
                SELECT
                    [Id],
                    [PublicKey],
                    [PrivateKey],
                    [RegistrationId],
                    'FeatureToggles',
                    [Created],
                    [Expired],
                    [LastModified]
                FROM [dbo].[FeatureTogglePublishingSigningKey]
            ");

            commandExecutor.ExecuteNonQuery(@"
                INSERT INTO [dbo].[RegisteredSigningKey]
                    ([Id], [PublicKey], [PrivateKey], [RegistrationId], [System], [Created], [Expired], [LastModified])
                SELECT
                    [Id],
                    [PublicKey],
                    [PrivateKey],
                    [RegistrationId],
                    'SupportLinks',
                    [Created],
                    [Expired],
                    [LastModified]
                FROM [dbo].[SupportLinkPublishingSigningKey]
            ");

            // The drops come only after both copies, so the source rows are still there while they
            // are read.
            commandExecutor.ExecuteNonQuery(@"
                DROP TABLE [dbo].[FeatureTogglePublishingSigningKey]
            ");
            commandExecutor.ExecuteNonQuery(@"
                DROP TABLE [dbo].[SupportLinkPublishingSigningKey]
            ");
        }
    }
}
