/*
 * Adds a MachineHealthCheckType column to MachineHealthCheck and fills it with
 * 'TentacleHealthCheck' for the rows that already exist.
 */
using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0320AddTypeToMachineHealthCheckTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The default only fills the existing rows. Because it is dropped right afterwards, later
        // inserts into this NOT NULL column must supply the type themselves.
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE dbo.MachineHealthCheck ADD
	MachineHealthCheckType NVARCHAR(50) NOT NULL CONSTRAINT DF_MachineHealthCheck_MachineHealthCheckType DEFAULT 'TentacleHealthCheck'

ALTER TABLE dbo.MachineHealthCheck DROP CONSTRAINT DF_MachineHealthCheck_MachineHealthCheckType  
");
    }
}
