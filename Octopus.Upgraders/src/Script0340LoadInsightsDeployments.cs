/*
 * Backfills Insights.Deployment from DeploymentHistory rows that have completed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0340LoadInsightsDeployments : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Only rows with a CompletedTime after the cutoff and a ChannelId are copied.
            // HadGuidedFailure is 1 when any GuidedFailureInterruptionRaised event is related to
            // the deployment's Id, and 0 otherwise. The insert names no columns, so the select
            // order follows the table's column order.
            commandExecutor.ExecuteNonQuery(@"
				insert into Insights.Deployment
				select DeploymentId as Id
					 , SpaceId 
					 , ProjectId
					 , EnvironmentId
					 , ReleaseId
					 , TaskState 
				     , CompletedTime
					 , case when exists (
								select * 
								from [Event] e 
								join EventRelatedDocument erd on e.Id = erd.EventId 
								where erd.RelatedDocumentId = dh.DeploymentId 
								  and e.Category = 'GuidedFailureInterruptionRaised')
							 then 1 
							 else 0 
						end as HadGuidedFailure
					 , ChannelId
					 , TenantId
				  from DeploymentHistory dh
				  where CompletedTime is not null
					AND CompletedTime > '20200101'
					AND ChannelId is not null
			");
        }
    }
}
