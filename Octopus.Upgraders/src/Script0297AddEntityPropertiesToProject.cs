/*
 * Adds a non-null LastModified column to the Project table. Export set documents are not changed.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0297AddEntityPropertiesToProject : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // There are no data changes for this upgrade script.
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The default constraint fills existing rows with the minimum datetimeoffset value, which
        // lets a NOT NULL column be added to a table that already has rows.
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE dbo.Project ADD
	LastModified datetimeoffset(7) NOT NULL CONSTRAINT DF_Project_LastModified DEFAULT '0001-01-01'
");
    }
}
