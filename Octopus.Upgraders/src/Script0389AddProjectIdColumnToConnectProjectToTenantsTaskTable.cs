/*
 * Adds a ProjectId column to ConnectProjectToTenantsTask, fills it from each row's JSON, makes it
 * required, and indexes it together with BusinessProcessState. The three column steps must run in
 * this order.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0389AddProjectIdColumnToConnectProjectToTenantsTaskTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The column starts out nullable because the existing rows have no value for it yet.
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ConnectProjectToTenantsTask] ADD [ProjectId] [nvarchar](50) NULL");
        // JSON_VALUE reads the top-level ProjectId property and yields NULL when the property is
        // absent.
        commandExecutor.ExecuteNonQuery(@"UPDATE [dbo].[ConnectProjectToTenantsTask] SET [ProjectId] = JSON_VALUE([JSON], '$.ProjectId')");
        // This step succeeds only if the backfill above left no NULLs. A row whose JSON lacks
        // ProjectId would make it fail.
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ConnectProjectToTenantsTask] ALTER COLUMN [ProjectId] [nvarchar](50) NOT NULL");
        commandExecutor.ExecuteNonQuery(@"
CREATE NONCLUSTERED INDEX [IX_ConnectProjectToTenantsTask_ProjectId_BusinessProcessState] ON [dbo].[ConnectProjectToTenantsTask]
 (
 	[ProjectId] ASC,
 	[BusinessProcessState] ASC
 ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
");
    }
}
