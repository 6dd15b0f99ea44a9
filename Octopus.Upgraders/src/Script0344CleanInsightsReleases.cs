/*
 * Adds Major, Minor and Patch integer columns to Insights.Release and fills them from the Version
 * string in two passes. A set-based SQL update first makes a rough split of each version. Then
 * every row is streamed back: versions that OctopusVersionParser rejects are deleted, and rows
 * whose stored elements differ from the parsed version are rewritten. Both write steps run in
 * batches of 500 rows with parameterised SQL.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Shared.Util;
using Octopus.Upgraders.CommonUpgraders;
using Octopus.Versioning.Octopus;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0344CleanInsightsReleases : UpgradeScript
    {
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Add major, minor, and patch columns
            log.LogInformation("Altering Insights.Release, adding version element columns.");
            // The zero defaults let NOT NULL columns be added to a table that already has rows.
            // Dropping them afterwards means later inserts must supply all three values.
            commandExecutor.ExecuteNonQuery(@"
				ALTER TABLE Insights.Release 
					ADD Major INT NOT NULL CONSTRAINT DF_Release_Major DEFAULT (0), 
						Minor INT NOT NULL CONSTRAINT DF_Release_Minor DEFAULT (0), 
						Patch INT NOT NULL CONSTRAINT DF_Release_Patch DEFAULT (0);
				ALTER TABLE Insights.Release DROP CONSTRAINT DF_Release_Major, DF_Release_Minor, DF_Release_Patch;
				");

            // Runs only after the columns exist. Its rough values are what the later C# pass
            // compares against.
            DoBestEffortPopulationOfVersionElementColumnsUsingASqlScript(commandExecutor, log);

            // Then, go through all of the releases in the Insights.Release table and delete any that aren't in a valid Octopus version format
            // Additionally, create a list of ones that are and also some fixup to create major, minor, patch columns
            DeleteInvalidVersionsAndCleanParsedOnes(commandExecutor, log);
        }

        private static void DoBestEffortPopulationOfVersionElementColumnsUsingASqlScript(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Splits Version on dots, numbers the parts per release and pivots parts 1 to 3 into
            // columns. The first part keeps its trailing digits and the others keep their leading
            // digits. A part with no digits where needed becomes '0', and missing parts or failed
            // casts become 0. Example: '2023.1.5-beta' splits to '2023', '1' and '5-beta'.
            // PATINDEX finds '-' at position 2 in the last part, so LEFT(val, 1) gives 5, and the
            // row gets 2023, 1, 5. '1.2' gets Patch 0.
            var affectedRows = commandExecutor.ExecuteNonQuery(@"
	           update Insights.Release 
				  set Major = versionElements.Major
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
								select id, [version], [value] 
								from Insights.Release 
								cross apply string_split([version], '.')
							) a
						) b
					) src
					pivot
					(
						max(versionElement)
						for rowNumber in ([1],[2],[3])
					) as piv
				) versionElements join Insights.Release r on r.Id = versionElements.releaseId 
				");
            log.LogInformation("{0} Insights releases had their version elements populated.", affectedRows);
        }

        /// <summary>
        /// One streamed row. Version is null when parsing failed; Major, Minor and Patch are the
        /// values currently stored.
        /// </summary>
        private record ReleaseWithVersion(string ReleaseId, OctopusVersion Version, int Major, int Minor, int Patch);

        /// <summary>
        /// Reads every release with its stored elements and sorts the rows into two groups:
        /// unparseable ones to delete and parseable ones whose elements need rewriting. Deletes run
        /// before updates.
        /// </summary>
        public static void DeleteInvalidVersionsAndCleanParsedOnes(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // True when any stored element differs from the parsed version, for example a stored
            // Patch of 0 against a parsed 2023.1.5.
            bool VersionColumnsAreIncorrect(ReleaseWithVersion r) => r.Version.Major != r.Major || r.Version.Minor != r.Minor || !(r.Version.Patch == r.Patch);

            var parser = new OctopusVersionParser();
            var reports = commandExecutor.Stream("select id, version, major, minor, patch from Insights.Release", r => new ReleaseWithVersion(r.GetString(0), ParseVersion(r.GetString(1)), r.GetInt32(2), r.GetInt32(3), r.GetInt32(4)));

            var releasesWithInvalidVersions = new List<ReleaseWithVersion>();
            var releasesWithVersionElementsThatNeedCorrecting = new List<ReleaseWithVersion>();
            log.LogInformation("Checking that Insights release versions are correct.");
            // The whole stream is read into the two lists before any delete or update runs.
            foreach (var release in reports)
            {
                if (release.Version == null)
                    releasesWithInvalidVersions.Add(release);
                else if (VersionColumnsAreIncorrect(release))
                    releasesWithVersionElementsThatNeedCorrecting.Add(release);
            }

            RemoveReleasesWithInvalidVersions(releasesWithInvalidVersions, commandExecutor, log);
            FixVersionsThatWereParsedIncorrectlyByEarlierStep(releasesWithVersionElementsThatNeedCorrecting, commandExecutor, log);

            // Captures the single parser created above. A failed parse returns null, which marks
            // the row for deletion.
            OctopusVersion? ParseVersion(string version) => parser.TryParse(version, out var otopusVersion) ? otopusVersion : null;
        }

        /// <summary>
        /// An empty list produces no batches, so nothing is deleted and only the log lines run.
        /// </summary>
        static void RemoveReleasesWithInvalidVersions(IReadOnlyCollection<ReleaseWithVersion> releasesWithInvalidVersions, IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            log.LogInformation("Removing {0} releases with invalid versions from Insights.Release.", releasesWithInvalidVersions.Count);
            // Batches of 500 ids keep each delete to 500 parameters, named from @Id0 upwards
            // within the batch.
            var batches = releasesWithInvalidVersions.Select(r => r.ReleaseId).BatchWithBlockSize(500);
            var removed = 0;
            foreach (var batch in batches)
            {
                var idParameters = batch.Select((id, index) => (Key: $"@Id{index}", Value: (object)id)).ToDictionary(i => i.Key, i => i.Value);
                var inClause = Enumerable.Range(0, idParameters.Count).Select(i => $"@Id{i}").CommaSeparate();
                var sql = $"delete from Insights.Release where Id in ({inClause})";
                removed += commandExecutor.ExecuteNonQuery(sql, idParameters);
                log.LogInformation("Removed {0} so far.", removed);
            }

            log.LogInformation("Completed removing releases with invalid versions from Insights.Release.");
        }

        static void FixVersionsThatWereParsedIncorrectlyByEarlierStep(IReadOnlyCollection<ReleaseWithVersion> releasesWithVersionElementsThatNeedCorrecting, IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            log.LogInformation("Fixing {0} releases with incorrectly parsed versions in Insights.Release.", releasesWithVersionElementsThatNeedCorrecting.Count);

            var batches = releasesWithVersionElementsThatNeedCorrecting.BatchWithBlockSize(500);

            var updated = 0;

            foreach (var batch in batches)
            {
                // Each release contributes four parameters that share one index suffix, so a full
                // batch binds 2000 parameters, below SQL Server's limit of 2100 per request.
                var idParameters = batch.SelectMany((item, index) => new[]
                                   {
                                       ($"@Id{index}", (object)item.ReleaseId),
                                       ($"@Major{index}", item.Version.Major),
                                       ($"@Minor{index}", item.Version.Minor),
                                       ($"@Patch{index}", item.Version.Patch)
                                   })
                                   .ToDictionary(i => i.Item1, i => i.Item2);
                // Every release added exactly four keys, so dividing by four gives the batch's row
                // count.
                var count = idParameters.Count() / 4;

                // Builds one UPDATE per release, joins them with newlines and sends them as a
                // single command with the shared parameter dictionary.
                var sqls = Enumerable.Range(0, count).Select(i => $"""

                                                                    UPDATE Insights.Release
                                                                    SET Major = @Major{i},
                                                                        Minor = @Minor{i},
                                                                        Patch = @Patch{i}
                                                                    WHERE Id = @Id{i};
                                                                  """)
                                     .NewLineSeparate();

                updated += commandExecutor.ExecuteNonQuery(sqls, idParameters);
                log.LogInformation("Fixed {0} so far.", updated);
            }

            log.LogInformation("{0} Insights releases had their version elements updated.", updated);
        }

        public override void UpgradeExportSet(Upgraders.ExportSet.IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
    }
}
