/*
 * Adds a Slug to spaced documents and to the steps and actions inside deployment and runbook
 * processes, both in an export set and in the SQL database. Each document gets its slug from
 * SlugGenerator, with a callback that reports whether a candidate is already taken by a sibling
 * under the same parent (space or project) or is reserved for that table. On the SQL side,
 * nullable Slug columns are added first, each table is filled row by row and then made NOT NULL,
 * and the unique constraints are added only after every table is filled. Process JSON is rewritten
 * in place and gets no column.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DbUp.Engine.Output;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Shared.Util;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0330AddSlugs : UpgradeScript
    {
        /// <summary>
        /// Kept as a string so it can be interpolated into DDL; both the add column statement and
        /// the later NOT NULL alter use it, so the column keeps the same width.
        /// </summary>
        const string SlugColumnLength = "210";

        const string SpaceTable = "Space";
        const string ProjectTable = "Project";
        const string AccountTable = "Account";
        const string ChannelTable = "Channel";
        const string DeploymentEnvironmentTable = "DeploymentEnvironment";
        const string FeedTable = "Feed";
        const string LifecycleTable = "Lifecycle";
        const string TeamTable = "Team";
        const string WorkerPoolTable = "WorkerPool";
        const string DeploymentTargetTable = "Machine";
        const string DeploymentProcessTable = "DeploymentProcess";
        const string RunbookProcessTable = "RunbookProcess";

        const string NameField = "Name";
        internal const string SlugField = "Slug";
        const string SpaceIdField = "SpaceId";
        const string ProjectIdField = "ProjectId";

        /// <summary>
        /// Compared case-insensitively, so a candidate of "ALL" or "All" counts as reserved as well
        /// as "all".
        /// </summary>
        static readonly string[] ReservedSlugs = new[] { "all" };

        /// <summary>
        /// Only Project has reserved slugs; every other table gets an empty array from
        /// GetReservedSlugsForTable.
        /// </summary>
        static readonly Dictionary<string, string[]> ReservedSlugsForTable = new()
        {
            { ProjectTable, ReservedSlugs }
        };

        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // These tables get slugs that are unique per SpaceId; Channel below is scoped per
            // ProjectId instead.
            var exportTablesWithSpaceIdReferences = new[]
            {
                ProjectTable,
                AccountTable,
                DeploymentEnvironmentTable,
                FeedTable,
                LifecycleTable,
                TeamTable,
                WorkerPoolTable
            };

            foreach (var exportTable in exportTablesWithSpaceIdReferences)
            {
                var tableFiles = exportSet.GetAll(exportTable);

                SetSlugsForExportSet(exportSet, tableFiles, GetReservedSlugsForTable(exportTable), SpaceIdField);
            }

            var exportTablesWithProjectIdReferences = new[]
            {
                ChannelTable
            };

            foreach (var exportTable in exportTablesWithProjectIdReferences)
            {
                var tableFiles = exportSet.GetAll(exportTable);

                SetSlugsForExportSet(exportSet, tableFiles, GetReservedSlugsForTable(exportTable), ProjectIdField);
            }

            // A process document gets no slug of its own; only its steps and actions are given
            // one.
            SetSlugsForProcessExportSet(exportSet, exportSet.GetAll(DeploymentProcessTable));
            SetSlugsForProcessExportSet(exportSet, exportSet.GetAll(RunbookProcessTable));
        }

        static string[] GetReservedSlugsForTable(string documentType)
        {
            if (!ReservedSlugsForTable.TryGetValue(documentType, out var reservedSlugs))
            {
                return Array.Empty<string>();
            }

            return reservedSlugs;
        }

        /// <summary>
        /// Keeps one list of used slugs per parent id, so a slug can repeat across parents but not
        /// within one: with SpaceId, documents in Spaces-1 and Spaces-2 each start from an empty
        /// list. With an empty parentFieldName, or a document that lacks the field, the parent id
        /// is the empty string, so all such documents share one list. Each file is saved back
        /// through SaveExportSetFile as soon as its slug is set.
        /// </summary>
        public static void SetSlugsForExportSet(IExportSet exportSet, IEnumerable<IExportSetFile> exportSetFiles, string[] reservedSlugs, string parentFieldName = "")
        {
            var usedSlugs = new Dictionary<string, List<string>>();

            foreach (var exportSetFile in exportSetFiles)
            {
                var json = exportSetFile.ParseJson();
                var parentId = string.Empty;
                if (!string.IsNullOrEmpty(parentFieldName))
                {
                    parentId = json.Value<string>(parentFieldName) ?? string.Empty;
                }

                if (!usedSlugs.ContainsKey(parentId))
                {
                    usedSlugs[parentId] = new List<string>();
                }
                
                // The callback reports a candidate as taken if a sibling already has it (a
                // case-sensitive List.Contains) or if it matches a reserved slug ignoring case.
                var slug = SlugGenerator.GenerateSlug(json.Value<string>(NameField)!, slug => usedSlugs[parentId].Contains(slug) || reservedSlugs.Contains(slug, StringComparer.OrdinalIgnoreCase));
                // Recorded before the next file is read, so later siblings see it as taken.
                usedSlugs[parentId].Add(slug);

                json[SlugField] = slug;
                exportSet.SaveExportSetFile(exportSetFile.DocumentId, json.ToJsonString());
            }
        }

        void SetSlugsForProcessExportSet(IExportSet exportSet, IEnumerable<IExportSetFile> exportSetFiles)
        {
            foreach (var exportSetFile in exportSetFiles)
            {
                var json = SetSlugsForProcessJson(exportSetFile.JsonString, out _, out _);
                exportSet.SaveExportSetFile(exportSetFile.DocumentId, json);
            }
        }

        /// <summary>
        /// Step slugs are unique among the steps, and action slugs among all actions of the whole
        /// process, because actionSlugs is not reset for each step; no slugs are reserved. The
        /// counts come back through out parameters so that a failed update can report them. Without
        /// a Steps property, the input string is returned unchanged and both counts stay zero;
        /// otherwise the JSON is serialised again without indentation.
        /// </summary>
        string SetSlugsForProcessJson(string json, out int totalSteps, out int totalActions)
        {
            var stepSlugs = new List<string>();
            var actionSlugs = new List<string>();
            var processData = json.ParseJson();

            totalSteps = 0;
            totalActions = 0;
            var steps = (JArray)processData["Steps"]!;

            if (steps is null)
            {
                return json;
            }

            foreach (var step in steps.Children())
            {
                totalSteps++;
                var stepSlug = SlugGenerator.GenerateSlug(step.Value<string>(NameField)!, stepSlugs.Contains);
                stepSlugs.Add(stepSlug);
                step[SlugField] = stepSlug;

                // A step with no Actions property still keeps its own step slug.
                var stepActions = (JArray)step["Actions"]!;
                if (stepActions is not null)
                {
                    foreach (var action in stepActions)
                    {
                        totalActions++;
                        var actionSlug = SlugGenerator.GenerateSlug(action.Value<string>(NameField)!, actionSlugs.Contains);
                        actionSlugs.Add(actionSlug);
                        action[SlugField] = actionSlug;
                    }
                }
            }

            return JsonConvert.SerializeObject(processData, Formatting.None);
        }

        /// <summary>
        /// Order matters here. Columns are added as nullable so that existing rows accept them.
        /// Each GenerateSlugs call fills its table and then sets the column to NOT NULL.
        /// SetUniqueConstraint runs last, once every row has a slug that is unique within its
        /// parent.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Add Slug column to each spaced domain table
            commandExecutor.ExecuteNonQuery($@"
                alter table [dbo].[{AccountTable}] add {SlugField} nvarchar({SlugColumnLength});
                alter table [dbo].[{ChannelTable}] add {SlugField} nvarchar({SlugColumnLength});
                alter table [dbo].[{DeploymentEnvironmentTable}] add {SlugField} nvarchar({SlugColumnLength});
                alter table [dbo].[{FeedTable}] add {SlugField} nvarchar({SlugColumnLength});
                alter table [dbo].[{LifecycleTable}] add {SlugField} nvarchar({SlugColumnLength});
                alter table [dbo].[{TeamTable}] add {SlugField} nvarchar({SlugColumnLength});
                alter table [dbo].[{WorkerPoolTable}] add {SlugField} nvarchar({SlugColumnLength});
                alter table [dbo].[{DeploymentTargetTable}] add {SlugField} nvarchar({SlugColumnLength});");

            // These local helpers bind the parent table, the id field and the table's reserved
            // slugs, so each call below only has to name the table.
            void GenerateSpaceScopedSlugs(string tableName)
            {
                GenerateSlugs(tableName, SpaceTable, SpaceIdField, GetReservedSlugsForTable(tableName), commandExecutor, log);
            }

            void GenerateProjectScopedSlugs(string tableName)
            {
                GenerateSlugs(tableName, ProjectTable, ProjectIdField, GetReservedSlugsForTable(tableName), commandExecutor, log);
            }
            
            // Projects slugs are generated when the project is created.
            GenerateSpaceScopedSlugs(AccountTable);
            GenerateSpaceScopedSlugs(DeploymentEnvironmentTable);
            GenerateSpaceScopedSlugs(FeedTable);
            GenerateSpaceScopedSlugs(LifecycleTable);
            GenerateSpaceScopedSlugs(TeamTable);
            GenerateSpaceScopedSlugs(WorkerPoolTable);
            GenerateSpaceScopedSlugs(DeploymentTargetTable);
            GenerateProjectScopedSlugs(ChannelTable);
            // Only non-frozen processes are rewritten; see GenerateSlugsForProcesses.
            GenerateSlugsForProcesses(DeploymentProcessTable, commandExecutor, log);
            GenerateSlugsForProcesses(RunbookProcessTable, commandExecutor, log);

            SetUniqueConstraint(commandExecutor);
        }

        /// <summary>
        /// Reads Id and Name, plus the parent id when both parent arguments are set. A NULL parent
        /// id becomes the empty string, so rows without a parent share one slug list. Each row is
        /// updated as soon as its slug is chosen, and the column is then altered to NOT NULL.
        /// Progress is logged every 100 rows and on the last row: with 250 rows, at 100, 200 and
        /// 250. With 0 rows, only the opening line is logged, but the column is still made NOT
        /// NULL.
        /// </summary>
        public static void GenerateSlugs(string tableName, string parentTableName, string parentIdFieldName, string[] reservedSlugs, IDbCommandExecutor commandExecutor, IUpgradeLog logger)
        {
            // Used only for the progress messages.
            var totalCount = commandExecutor.ExecuteScalar<int>($"SELECT COUNT(Id) FROM [dbo].[{tableName}]");
            
            IEnumerable<Document> docs;
            if (!string.IsNullOrEmpty(parentTableName) && !string.IsNullOrEmpty(parentIdFieldName))
            {
                docs = commandExecutor.Stream($"select Id, Name, {parentIdFieldName} from [dbo].[{tableName}]",
                    r => new Document(r.GetString(0), r.IsDBNull(1) ? null : r.GetString(1), r.IsDBNull(2) ? string.Empty : r.GetString(2)));
            }
            else
            {
                docs = commandExecutor.Stream($"select Id, Name from [dbo].[{tableName}]",
                    r => new Document(r.GetString(0), r.IsDBNull(1) ? string.Empty : r.GetString(1), string.Empty));
            }

            logger.LogInformation($"Upgrading {totalCount} records in {tableName}");
            var currentCount = 0;
            var usedSlugs = new Dictionary<string, List<string>>();
            foreach (var doc in docs)
            {
                // A Space with an empty or missing name is slugged from "Private". The ContainsKey
                // check is needed because the list for a parent is created only after its first
                // slug.
                var slug = SlugGenerator.GenerateSlug(tableName == SpaceTable && string.IsNullOrEmpty(doc.Name) ? "Private" : doc.Name,
                    slug => (usedSlugs.ContainsKey(doc.ParentId) && usedSlugs[doc.ParentId].Contains(slug)) || reservedSlugs.Contains(slug, StringComparer.OrdinalIgnoreCase));
                if (usedSlugs.ContainsKey(doc.ParentId))
                {
                    usedSlugs[doc.ParentId].Add(slug);
                }
                else
                {
                    usedSlugs.Add(doc.ParentId, new List<string> { slug });
                }
                commandExecutor.ExecuteNonQuery($"update [dbo].[{tableName}] set Slug = @slug where Id = @id", new Dictionary<string, object?>
                {
                    { "@id", doc.Id },
                    { "@slug", slug }
                });
                currentCount++;

                if (currentCount % 100 == 0 || currentCount == totalCount)
                {
                    logger.LogInformation($"{currentCount}/{totalCount} upgraded in {tableName}");
                }
            }

            var sql = $"alter table [dbo].[{tableName}] alter column Slug nvarchar({SlugColumnLength}) not null";
            commandExecutor.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Only rows with IsFrozen = 0 are counted and rewritten, so frozen processes keep their
        /// JSON without slugs. A failed update is rethrown with the process id, its zero-based
        /// position (currentCount is only incremented after a success), its step and action counts
        /// and the length of the original JSON.
        /// </summary>
        void GenerateSlugsForProcesses(string tableName, IDbCommandExecutor commandExecutor, IUpgradeLog logger)
        {
            var totalCount = commandExecutor.ExecuteScalar<int>($"SELECT COUNT(Id) FROM [dbo].[{tableName}] where IsFrozen = 0");

            var docs = commandExecutor.Stream($"select Id, JSON from [dbo].[{tableName}] where IsFrozen = 0",
                reader => new ProcessDocument(reader.GetString(0), reader.GetString(1)));

            logger.LogInformation($"Upgrading {totalCount} records in {tableName}");
            var currentCount = 0;

            foreach (var (id, json) in docs)
            {
                var updatedJson = SetSlugsForProcessJson(json, out var totalSteps, out var totalActions);

                try
                {
                    commandExecutor.ExecuteNonQuery($"update [dbo].[{tableName}] set JSON = @json where Id = @id", new Dictionary<string, object?>
                    {
                        { "@id", id },
                        { "@json", updatedJson }
                    });
                }
                catch (Exception ex)
                {
                    throw new Exception($"Failed to upgrade process {id} ({currentCount} in sequence) with {totalSteps} steps and {totalActions} actions (JSON length {json.Length})", ex);
                }

                currentCount++;

                if (currentCount % 100 == 0 || currentCount == totalCount)
                {
                    logger.LogInformation($"{currentCount}/{totalCount} upgraded in {tableName}");
                }
            }
        }

        /// <summary>
        /// Runs after all tables are filled, because rows would still share NULL slugs before then.
        /// Channel slugs were generated per ProjectId, and its constraint includes SpaceId and
        /// ProjectId; the other tables match their per-SpaceId generation.
        /// </summary>
        void SetUniqueConstraint(IDbCommandExecutor commandExecutor)
        {
            // No constraint on action, property or variable slugs because they are unique within their parent only.
            commandExecutor.ExecuteNonQuery($@"
                alter table [dbo].[Account] add constraint UQ_AccountSlugUnique unique nonclustered ([SpaceId], [Slug]);
                alter table [dbo].[Channel] add constraint UQ_ChannelSlugUnique unique nonclustered ([SpaceId], [ProjectId], [Slug]);
                alter table [dbo].[DeploymentEnvironment] add constraint UQ_DeploymentEnvironmentSlugUnique unique nonclustered ([SpaceId], [Slug]);
                alter table [dbo].[Feed] add constraint UQ_FeedSlugUnique unique nonclustered ([SpaceId], [Slug]);
                alter table [dbo].[Lifecycle] add constraint UQ_LifecycleSlugUnique unique nonclustered ([SpaceId], [Slug]);
                alter table [dbo].[Team] add constraint UQ_TeamSlugUnique unique nonclustered ([SpaceId], [Slug]);
                alter table [dbo].[WorkerPool] add constraint UQ_WorkerPoolSlugUnique unique nonclustered ([SpaceId], [Slug]);
                alter table [dbo].[Machine] add constraint UQ_MachineSlugUnique unique nonclustered ([SpaceId], [Slug]);
            ");
        }

        /// <summary>
        /// Name is nullable because a NULL Name column is read as null when a parent column is also
        /// selected.
        /// </summary>
        record Document(string Id, string? Name, string ParentId);

        /// <summary>
        /// Deconstructed into (id, json) in GenerateSlugsForProcesses.
        /// </summary>
        record ProcessDocument(string Id, string Json);
    }
}
