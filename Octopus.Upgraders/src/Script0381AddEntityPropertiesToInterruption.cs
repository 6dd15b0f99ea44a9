/*
 * Adds a LastModified datetimeoffset column to the Interruption table.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0381AddEntityPropertiesToInterruption : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // A NOT NULL column needs a value for every existing row, so the named default stamps them
        // all with the start of the datetimeoffset range.
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE dbo.Interruption ADD
	LastModified datetimeoffset(7) NOT NULL CONSTRAINT DF_Interruption_LastModified DEFAULT '0001-01-01'
");
    }
}
