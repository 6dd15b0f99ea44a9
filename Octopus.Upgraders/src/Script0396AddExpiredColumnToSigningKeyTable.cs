/*
 * Adds a nullable Expired datetimeoffset column to SigningKey in the SQL step; export sets are
 * left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0396AddExpiredColumnToSigningKeyTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The column is nullable, so existing keys start with no expiry time recorded.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[SigningKey] ADD [Expired] [datetimeoffset](7) NULL");
    }
}
