/*
 * Adds a required LastModified column to Space. Existing rows, and later inserts that give no
 * value, get 0001-01-01 at offset +00:00 from the named default constraint.
 */
using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0317AddLastModifiedColumnToSpace : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(
            "ALTER TABLE [dbo].[Space] ADD [LastModified] DATETIMEOFFSET(7) NOT NULL CONSTRAINT DF_Space_LastModified DEFAULT '0001-01-01'");
    }
}
