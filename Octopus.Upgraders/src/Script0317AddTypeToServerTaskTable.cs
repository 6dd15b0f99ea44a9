/*
 * Adds a ServerTaskType column to ServerTask and sets every existing row to 'ServerTask'. It then
 * marks the tasks named 'Health' as 'HealthCheckServerTask'.
 */
using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0317AddTypeToServerTaskTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE dbo.ServerTask ADD
	ServerTaskType NVARCHAR(50) NOT NULL CONSTRAINT DF_ServerTask_ServerTaskType DEFAULT 'ServerTask'  
");
        // This runs as a separate batch because SQL Server compiles a whole batch before running
        // it. It would reject a reference to the column before the column exists.
        commandExecutor.ExecuteNonQuery(@"
UPDATE dbo.ServerTask SET [ServerTaskType] = 'HealthCheckServerTask' where [Name] = 'Health'
");
    }
}
