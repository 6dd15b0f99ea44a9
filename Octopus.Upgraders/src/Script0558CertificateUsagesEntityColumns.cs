/*
 * Changes only the database schema, leaving export sets unchanged. A single ALTER TABLE adds both
 * columns.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.CommonUpgraders;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// Adds DataVersion and LastModified columns to CertificateUsagesReadModel
    /// </summary>
    public class Script0558CertificateUsagesEntityColumns : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // NOT NULL columns need a value for existing rows. SQL Server fills ROWVERSION itself,
            // and LastModified takes the named default, so each existing row gets 0001-01-01
            // 00:00:00 +00:00.
            commandExecutor.ExecuteNonQuery($@"ALTER TABLE [dbo].[CertificateUsagesReadModel] ADD
    [DataVersion] ROWVERSION NOT NULL,
    [LastModified] datetimeoffset(7) NOT NULL CONSTRAINT DF_CertificateUsagesReadModel_LastModified DEFAULT '0001-01-01'");
        }
    }
}
