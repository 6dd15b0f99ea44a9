/*
 * Adds a nullable PriorityTime column to ServerTask in the SQL step; exported data is not changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0402AddPriorityTimeToServerTask : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    /// <summary>
    /// datetimeoffset without a precision takes SQL Server's default of 7, and existing tasks get
    /// NULL.
    /// </summary>
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // add priority time to server task table
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ServerTask] ADD PriorityTime datetimeoffset NULL");
    }
}
