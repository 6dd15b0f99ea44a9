/*
 * Adds a non-null LastModified column to the ServerTask table. Export set documents are not
 * changed.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0298AddEntityPropertiesToServerTask : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // There are no data changes for this upgrade script.
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Existing rows get the minimum datetimeoffset value through the default constraint, which
        // lets NOT NULL apply to a table that already has rows.
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE dbo.ServerTask ADD
	LastModified datetimeoffset(7) NOT NULL CONSTRAINT DF_ServerTask_LastModified DEFAULT '0001-01-01'
");
    }
}
