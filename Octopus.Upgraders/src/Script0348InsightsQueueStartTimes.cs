/*
 * Adds QueueTime and StartTime to Insights.Deployment in three moves: add them as nullable,
 * backfill them from DeploymentHistory, then make them NOT NULL.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0348InsightsQueueStartTimes : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // No migration for export/import (Octopus servers are upgraded in place)
        // See comments in ExportHandler.IncludeScriptRunnerInfo
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor,
        IUpgradeLog log)
    {
        // The columns start as nullable because existing rows have no value. They are added in a
        // separate batch so that the next batch can reference them.
        commandExecutor.ExecuteNonQuery(@"
				ALTER TABLE Insights.Deployment 
					ADD QueueTime datetimeoffset NULL, 
						StartTime datetimeoffset NULL
				    ");

        // The LEFT JOIN keeps deployments that have no history row, and those fall back to
        // CompletedTime. Any row still NULL afterwards makes the NOT NULL change fail.
        commandExecutor.ExecuteNonQuery(@"
				UPDATE Insights.Deployment
				SET QueueTime = IsNull(dh.QueueTime, Insights.Deployment.CompletedTime), -- Use CompletedTime in case it's gone from the history table
				    StartTime = IsNull(dh.StartTime, Insights.Deployment.CompletedTime)
				FROM Insights.Deployment
					LEFT JOIN DeploymentHistory dh on Insights.Deployment.Id = dh.DeploymentId
				

				ALTER TABLE Insights.Deployment ALTER COLUMN QueueTime datetimeoffset NOT NULL 
				ALTER TABLE Insights.Deployment ALTER COLUMN StartTime datetimeoffset NOT NULL
				");
    }
}
