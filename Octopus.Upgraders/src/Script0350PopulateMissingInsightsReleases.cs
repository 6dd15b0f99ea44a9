/*
 * Backfills the Insights.Release table from Release for releases that have no Insights row yet and
 * were assembled on or after the cutoff in the filter. Each version string is split into numeric
 * Major, Minor and Patch columns. UpgradeSql runs the insert first and then hands over to a step
 * shared with script 0344. The export-set upgrade does nothing.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0350PopulateMissingInsightsReleases : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Runs first, so the rows inserted here already exist when the shared 0344 step runs.
        DoBestEffortPopulationOfVersionElementColumnsUsingASqlScript(commandExecutor, log);
        Script0344CleanInsightsReleases.DeleteInvalidVersionsAndCleanParsedOnes(commandExecutor, log);
    }

    static void DoBestEffortPopulationOfVersionElementColumnsUsingASqlScript(IDbCommandExecutor commandExecutor,
        IUpgradeLog log)
    {
        // Splits Version on '.', numbers the pieces, and pivots pieces 1 to 3 into columns. Piece
        // 1 keeps its trailing digits and later pieces keep their leading digits; a piece that
        // starts with a non-digit becomes '0'. A missing or non-numeric piece becomes 0 through
        // try_cast and isnull. For example, 'v2.10.3-rc' gives 2, 10, 3, and '1.0' gives Patch 0.
        // The left join on Insights.Release skips releases that are already present.
        var after = commandExecutor.ExecuteNonQuery(@"
				insert into Insights.Release
				select r.Id
					, r.SpaceId
					, r.ProjectId
					, r.ChannelId
					, r.Assembled
					, r.Version
					, Major = versionElements.Major
					, Minor = versionElements.Minor
					, Patch = versionElements.Patch
				from (
					select ReleaseId,
						RawVersion,
						isnull(try_cast([1] as int), 0) as Major,
						isnull(try_cast([2] as int), 0) as Minor, 
						isnull(try_cast([3] as int), 0) as Patch 
						from 
						(
						select releaseId,
							rawVersion, 
							case when rowNumber = 1 
									then case when indexOfRightMostNumber < 0 then val 
											when indexOfRightMostNumber = 0 then '0'
											else RIGHT(val, indexOfRightMostNumber) 
										end
									else case when indexOfLeftMostNumber < 0 then val 
											when indexOfLeftMostNumber = 0 then '0'
											else LEFT(val, indexOfLeftMostNumber) 
										end 
							end as versionElement,
							rowNumber
						from(
							select id as releaseId,
									[version] as rawVersion,
									[value] as val, 
									PATINDEX('%[^0-9]%', reverse([value])) - 1 as indexOfRightMostNumber,	   
									PATINDEX('%[^0-9]%', [value]) - 1 as indexOfLeftMostNumber,
									ROW_NUMBER() over (partition by (id) order by (select null)) as rowNumber 
							from (	
								select r.id, r.[version], [value] 
								from Release r
								left join Insights.Release ir on ir.Id = r.Id
								cross apply string_split(r.[version], '.')
								where ir.Id is null
			  					  and r.Assembled >= '20200101'
							) a
						) b
					) src
					pivot
					(
						max(versionElement)
						for rowNumber in ([1],[2],[3])
					) as piv
				) versionElements join Release r on r.Id = versionElements.releaseId  ");
        // ExecuteNonQuery returns the affected-row count, so this logs how many Insights rows were
        // inserted.
        log.LogInformation("{0} Insights releases were inserted.", after);
    }
}
