/*
 * Adds ServerTask.ExecutionPipeline as a nullable column and fills it from each task's JSON
 * document.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0499AddExecutionPipelineToServerTask : UpgradeScript
{
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[ServerTask] ADD [ExecutionPipeline] NVARCHAR(50)");
        // NULLIF turns an empty JSON string into NULL, and COALESCE then substitutes '{}', so
        // empty documents read as an empty object. Because of OUTER APPLY, tasks without an
        // ExecutionPipeline property still match and get NULL. Example: JSON
        // {"ExecutionPipeline":"X"} sets the column to X.
        commandExecutor.ExecuteNonQuery(@"UPDATE serverTask SET
    [ExecutionPipeline] = json.[ExecutionPipeline]
FROM [dbo].[ServerTask] AS serverTask 
OUTER APPLY OPENJSON(COALESCE(NULLIF(serverTask.[JSON], ''), '{}')) WITH (
    [ExecutionPipeline] NVARCHAR(50) '$.ExecutionPipeline'
) AS json");
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }
}
