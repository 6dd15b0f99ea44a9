using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// This upgrade script removes completed ProcessExecutionSaga saga instances created in the Octopus Server database.
    /// Removing these sagas helps to clean up database storage space normally occupied by completed sagas.
    /// </summary>
    public class Script0579RemoveCompletedProcessExecutionSagas : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Deletes saga rows whose ProcessExecution row no longer exists. The left join with
            // the null test keeps every saga that still has a matching execution.
            commandExecutor.ExecuteNonQuery(@"
delete saga from [nsb].[ExecutionsEndpoint_ProcessExecutionSaga] as saga
left outer join [executions].ProcessExecutions as pe on saga.Correlation_ProcessExecutionId = pe.id
where pe.id is null
");
        }
    }
}
