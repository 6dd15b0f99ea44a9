/*
 * Backfills Insights.Release from each release's creation event in the event history.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0338LoadInsightsReleases : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context){}
        
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The CTE keeps the lowest AutoId Created event per release, so a release with several
            // creation events still yields one row. ChangeDetails is decompressed and its
            // $.DocumentContext is parsed for Version, ChannelId and Assembled. Rows missing any
            // of these, a SpaceId, or an Assembled value on or after the cutoff are skipped. The
            // insert names no columns, so the select order must match the table's column order.
            // The leading semicolon ends any earlier statement before WITH.
            commandExecutor.ExecuteNonQuery(@"				 
				;with UniqueEvents as (
					select MIN(e.autoId) as AutoId, erd.RelatedDocumentId as ReleaseId
					from [Event] e
					join EventRelatedDocument erd on erd.EventId = e.Id and erd.RelatedDocumentIdPrefix = 'Releases'
					where e.Category in ('Created')		
					group by RelatedDocumentId
				)	
				insert into Insights.Release		
				select UniqueEvents.ReleaseId, e.SpaceId, e.ProjectId, ChannelId, Assembled, [Version]
				from [Event] e
				join UniqueEvents on e.AutoId = UniqueEvents.AutoId 
				cross apply OPENJSON(DECOMPRESS(ChangeDetails), '$.DocumentContext') with 
				( 
					[Version] NVARCHAR(100) '$.Version', 
					ChannelId NVARCHAR(50) '$.ChannelId',
					Assembled DATETIMEOFFSET(7) '$.Assembled'				  
				)
				where Assembled is not null
				  and SpaceId is not null
				  and ChannelId is not null
				  and [Version] is not null
			  	  and Assembled >= '20200101'
				order by SpaceId, ProjectId
			");
        }
    }
}
