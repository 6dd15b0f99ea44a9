using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0401PopulateMissingInsightsReleasesFromAug2023 : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    /// <summary>
    /// We have previously put workarounds in place for how we produce insights records which references upgrade script 0344.
    /// But any releases created since August 2023 have not had Insight release records created for them due to a bug related to how we capture details from the Git Resources table.
    /// This script just repeats the logic of 0344 to backfill the missing records to bring things back up to date.
    /// </summary>
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Population must run before cleanup so the newly inserted rows get the same
        // invalid-version deletion and cleaning.
        DoBestEffortPopulationOfVersionElementColumnsUsingASqlScript(commandExecutor, log);

        Script0344CleanInsightsReleases.DeleteInvalidVersionsAndCleanParsedOnes(commandExecutor, log);
    }

    static void DoBestEffortPopulationOfVersionElementColumnsUsingASqlScript(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Note that some releases with very invalid versions might still not make it into the Insights.Release table here.
        // This is relatively rare as regex for min requirements of SemVer2 is `^((?<prefix>.*?)v)?(?=[0-9]+?(\.|-|\+|$))` which is very lax.
        // If any releases are missed, they will be filled in by the application when the insights release is next updated (or via Diagnostics TryFixItBroken endpoint).

        // replaced routine (script 0344)
        var rowCount = commandExecutor.ExecuteNonQuery(@"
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
			  				  and r.Assembled >= '20230801'
							) a
						) b
					) src
					pivot
					(
						max(versionElement)
						for rowNumber in ([1],[2],[3])
					) as piv
				) versionElements join Release r on r.Id = versionElements.releaseId  ");

        log.LogInformation("{0} Insights releases were inserted.", rowCount);
    }
}
