/*
 * Creates the certificate usage tables: a parent keyed by certificate Id and a child table of
 * records naming what refers to that certificate.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0540AddCertificateUsageReadModelSchema : UpgradeScript
    {
        /// <summary>
        /// A record's key is certificate, referrer type and referrer id, so each referrer is stored
        /// once per certificate; the foreign key needs the parent row to exist before any record
        /// for it is inserted.
        /// </summary>
        const string CreateTables = @"CREATE TABLE [dbo].[CertificateUsagesReadModel] (
    [Id] NVARCHAR(210) NOT NULL,
    CONSTRAINT [PK_CertificateUsagesReadModel] PRIMARY KEY CLUSTERED ([Id])
)

CREATE TABLE [dbo].[CertificateUsagesReadModelRecord] (
    [CertificateId] NVARCHAR(210) NOT NULL,
    [ReferrerType] NVARCHAR(50) NOT NULL,
    [ReferrerId] NVARCHAR(50) NOT NULL,
    CONSTRAINT [PK_CertificateUsagesReadModelRecord] PRIMARY KEY CLUSTERED ([CertificateId], [ReferrerType], [ReferrerId]),
    CONSTRAINT [FK_CertificateUsagesReadModelRecord_CertificateId] FOREIGN KEY ([CertificateId]) REFERENCES [dbo].[CertificateUsagesReadModel] ([Id])
)";

        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(CreateTables);
        }
    }
}
