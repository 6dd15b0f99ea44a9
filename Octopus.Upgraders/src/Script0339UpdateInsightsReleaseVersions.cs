/*
 * Corrects the Version of backfilled Insights.Release rows using later release modification
 * events.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0339UpdateInsightsReleaseVersions : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context){}
        
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // For each release, the CTE finds the highest AutoId Modified event after the cutoff
            // whose Differences contain a non-null /Version change. Events that are also related
            // to a Deployment document are excluded. The outer query reads that event's /Version
            // value again and writes it to the release. For example, if a release was changed to
            // 1.0.1 and later to 1.0.2, the event with the higher AutoId sets the Version to
            // 1.0.2. Releases with no qualifying event keep their loaded Version.
            commandExecutor.ExecuteNonQuery(@"   
				;with LatestEvents as (
					select Max(e.autoId) as AutoId, erd.RelatedDocumentId as ReleaseId
					from [Event] e
					join EventRelatedDocument erd on erd.EventId = e.Id and erd.RelatedDocumentIdPrefix = 'Releases'
					cross apply OPENJSON(DECOMPRESS(ChangeDetails)) with (Differences NVARCHAR(max) '$.Differences' as json) 
					cross apply OPENJSON(Differences) with ( 
							[Path] NVARCHAR(max) '$.path',
							newVersion nvarchar(max) '$.value'
						)
					where e.Category in ('Modified')	
						and e.Occurred >= '20200101'
						and [Path] = '/Version'
						and newVersion is not null
						and not exists (select * 
										from EventRelatedDocument erdDeploy 
										where RelatedDocumentIdPrefix in ('Deployments') 
										and erdDeploy.EventId = e.Id)
					group by RelatedDocumentId
				)
				update Insights.Release
				set [Version] = modified.ModifiedVersion 
				from 
				(	
					select LatestEvents.ReleaseId, ModifiedVersion
					from [Event] e
					join LatestEvents on e.AutoId = LatestEvents.AutoId 
					cross apply OPENJSON(DECOMPRESS(ChangeDetails)) with (Differences NVARCHAR(max) '$.Differences' as json) 
					cross apply OPENJSON(Differences) with ( 
							[Path] NVARCHAR(max) '$.path',
							ModifiedVersion nvarchar(max) '$.value'
						)		
					where [Path] = '/Version'
						and e.Occurred >= '20200101'
				) as modified
				where modified.ReleaseId = Insights.Release.Id");
        }
    }
}
