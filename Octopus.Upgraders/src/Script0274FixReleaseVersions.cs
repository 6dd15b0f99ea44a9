/*
 * Rewrites release versions containing characters other than letters, digits, '.', '-', '_', '+'
 * and '\' so that they hold only allowed characters, while keeping versions unique within a
 * project. Each disallowed character becomes '-', and '-' is then appended until no clash remains.
 * The export-set path checks for clashes against the parsed files and the versions it has already
 * assigned. The SQL path checks the Release table itself, one record at a time, and only for
 * releases assembled on or after a fixed cutoff.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0274FixReleaseVersions : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            var allReleases = exportSet.GetAll(TableName).ToList();
            // Holds the (projectId, version) pairs assigned earlier in this run, so two releases
            // of one project cannot be given the same rewritten version.
            var assignedVersions = new HashSet<(string, string)>();

            foreach (var releaseFile in allReleases)
            {
                var release = releaseFile.ParseJson();
                var version = release["Version"].ToString();
                var projectId = release["ProjectId"].ToString();
                
                if (InvalidChars.Match(version).Success)
                {
                    // Example: "1.0 beta!" becomes "1.0-beta-". Each invalid character is replaced
                    // separately, so two adjacent spaces give two dashes.
                    version = IndividualInvalidChars.Replace(version, ReplaceChar);
                    
                    // The clash check reads the original files and the versions assigned earlier
                    // in this run. Each loop pass also reparses every release.
                    while (allReleases.Select(r => r.ParseJson()).Any(j => j["Version"].ToString() == version && j["ProjectId"].ToString() == projectId)
                           || assignedVersions.Contains((projectId, version)))
                    {
                        // Example: if "1.0-beta" already exists in the project, the candidates
                        // tried are "1.0-beta-", then "1.0-beta--", and so on.
                        version += ReplaceChar;
                    }

                    assignedVersions.Add((projectId, version));
                    release["Version"] = version;
                    exportSet.SaveExportSetFile(releaseFile.DocumentId, release.ToJsonString());
                }
            }
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // All rows are read into memory before any UPDATE runs.
            var records = commandExecutor.Stream(SelectSql(),
                    (record) => new Record(
                        (string)record["Id"],
                        (string)record["Version"],
                        (string)record["ProjectId"]))
                .ToList();

            records.ForEach(record => UpgradeDocumentAndSave(record, commandExecutor));
        }
        
        string SelectSql()
        {
            return @$"SELECT [Id], [Version], [ProjectId] FROM [dbo].[{TableName}] WHERE [Assembled] >= '2021-01-04'";
        }

        void UpgradeDocumentAndSave(Record record, IDbCommandExecutor commandExecutor)
        {
            if (!InvalidChars.Match(record.Version).Success)
                return;
            
            record.Version = IndividualInvalidChars.Replace(record.Version, ReplaceChar);
            
            // Each UPDATE is written before the next record is checked, so later records see
            // versions that were already renamed in the table.
            while (VersionExists(commandExecutor, record.Version, record.ProjectId))
            {
                record.Version += ReplaceChar;
            }

            var (updateSql, @params) = SaveSql(record.Id, record.Version);
            commandExecutor.ExecuteNonQuery(updateSql, @params);

            static (string, IDictionary<string, object>) SaveSql(string id, string version)
            {
                return ($"UPDATE [dbo].[{TableName}] SET [Version] = @version WHERE [Id] = @id", new Dictionary<string, object>
                {
                    {"version", version},
                    {"id", id}
                });
            }
        }

        bool VersionExists(IDbCommandExecutor commandExecutor, string version, string projectId)
        {
            var exists = false;

            // exists stays false unless the reader callback runs and sees a count above zero.
            commandExecutor.ExecuteReader(@$"SELECT COUNT(*) FROM [dbo].[{TableName}] WHERE [Version] = @version AND [ProjectID] = @projectId",
                reader =>
                {
                    exists = reader.GetInt32(0) > 0;
                },
                new Dictionary<string, object>
                {
                    {"version", version},
                    {"projectId", projectId}
                });

            return exists;
        }

        /// <summary>
        /// InvalidChars decides whether a version needs rewriting. IndividualInvalidChars matches
        /// one character at a time, so each character gets its own replacement.
        /// </summary>
        static readonly Regex InvalidChars = new Regex(@"[^A-Za-z0-9.\-_+\\]+");
        static readonly Regex IndividualInvalidChars = new Regex(@"[^A-Za-z0-9.\-_+\\]");
        private const string TableName = "Release";
        private const string ReplaceChar = "-";

        private class Record
        {
            public Record(string id, string version, string projectId)
            {
                Id = id;
                Version = version;
                ProjectId = projectId;
            }
            
            public string Id { get; }
            public string ProjectId { get; }

            /// <summary>
            /// Version is settable because UpgradeDocumentAndSave rewrites it in place before
            /// saving.
            /// </summary>
            public string Version { get; set; }
        }
    }
}
