/*
 * Adds a ROWVERSION column to CustomField and indexes it together with SpaceId, so changed rows
 * can be found per space.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0593AddDataVersionToCustomField : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // SQL Server fills ROWVERSION itself, so NOT NULL needs no default, and it bumps the value
        // on every row update.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[CustomField] ADD [DataVersion] ROWVERSION NOT NULL");
        // Must run after the column is added, since the index references it.
        commandExecutor.ExecuteNonQuery("CREATE NONCLUSTERED INDEX IX_CustomField_SpaceDataVersion ON [dbo].[CustomField] ([SpaceId], [DataVersion])");
    }
}
