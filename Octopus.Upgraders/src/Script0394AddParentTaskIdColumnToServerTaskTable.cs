/*
 * Adds a nullable ParentServerTaskId text column to the ServerTask table in the SQL step. The
 * export-set step is empty, so exported data is left as it is.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0394AddParentTaskIdColumnToServerTaskTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // NULL lets existing task rows take the new column without needing a default value.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[ServerTask] ADD [ParentServerTaskId] [nvarchar](50) NULL");
    }
}
