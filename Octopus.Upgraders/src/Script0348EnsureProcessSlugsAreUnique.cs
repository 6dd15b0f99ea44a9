/*
 * Rewrites deployment and runbook process JSON so that no two steps in a process share a slug and
 * no two actions in a process share a slug. It does this both for exported documents and for
 * database rows that are not frozen. Both paths send each document's JSON through
 * EnsureSlugsAreUniqueForProcessJson, which walks steps and actions in order. The first holder of
 * each slug keeps it, and each later duplicate gets a new slug from Uniquifier. Only documents
 * reported as changed are written back.
 */
using DbUp.Engine.Output;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Shared.Util;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0348EnsureProcessSlugsAreUnique : UpgradeScript
{
    private const string DeploymentProcessTable = "DeploymentProcess";
    private const string RunbookProcessTable = "RunbookProcess";

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        EnsureSlugsAreUniqueForExportSet(exportSet, exportSet.GetAll(DeploymentProcessTable));
        EnsureSlugsAreUniqueForExportSet(exportSet, exportSet.GetAll(RunbookProcessTable));
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        EnsureSlugsAreUniqueForTable(commandExecutor, DeploymentProcessTable, log);
        EnsureSlugsAreUniqueForTable(commandExecutor, RunbookProcessTable, log);
    }

    /// <summary>
    /// A file is saved under its DocumentId only if at least one slug changed.
    /// </summary>
    private static void EnsureSlugsAreUniqueForExportSet(IExportSet exportSet,
        IEnumerable<IExportSetFile> exportSetFiles)
    {
        foreach (var exportSetFile in exportSetFiles)
        {
            var (hasUpgrades, json) = EnsureSlugsAreUniqueForProcessJson(exportSetFile.JsonString, out _, out _);
            if (hasUpgrades)
                exportSet.SaveExportSetFile(exportSetFile.DocumentId, json);
        }
    }

    /// <summary>
    /// The table name is inserted directly into the SQL text, while id and JSON are passed as
    /// parameters. Only rows with IsFrozen = 0 are read or updated.
    /// </summary>
    public static void EnsureSlugsAreUniqueForTable(IDbCommandExecutor commandExecutor,
        string tableName,
        IUpgradeLog logger)
    {
        // The count is taken before streaming and is used only in progress messages.
        var noOfRecords = commandExecutor.ExecuteScalar<int>(
            $"SELECT COUNT(Id) FROM [dbo].[{tableName}] where IsFrozen = 0");

        // Columns are read by position: 0 is Id and 1 is JSON.
        var records = commandExecutor.Stream(
            $"select Id, JSON from [dbo].[{tableName}] where IsFrozen = 0",
            reader =>
                new ProcessDocument(
                    reader.GetString(0),
                    reader.GetString(1)));

        logger.LogInformation($"Upgrading {noOfRecords} records in {tableName}");
        var count = 0;
        foreach (var (id, processJson) in records)
        {
            var (hasUpgrades, json) = EnsureSlugsAreUniqueForProcessJson(processJson, out var totalSteps, out var totalActions);
            if (hasUpgrades)
            {
                try
                {
                    commandExecutor.ExecuteNonQuery(
                        $"update [dbo].[{tableName}] set JSON = @json where Id = @id",
                        new Dictionary<string, object> { { "@id", id }, { "@json", json } });
                }
                catch (Exception ex)
                {
                    // The wrapped error gives the process id, how many rows were already updated,
                    // the step and action totals, and the JSON length.
                    throw new Exception(
                        $"Failed to upgrade process {id} ({count} in sequence) with {totalSteps} steps and {totalActions} actions (JSON length {processJson.Length})",
                        ex);
                }

                count++;
                // Progress is logged every 100 updated rows, and again when the count reaches the
                // total, which only happens if every row changed; e.g. 250 rows that all change
                // log 100, 200 and 250.
                if (count % 100 == 0 || count == noOfRecords)
                    logger.LogInformation($"{count}/{noOfRecords} upgraded in {tableName}");
            }
        }
    }

    /// <summary>
    /// The step and action totals are counted even when nothing changes. Without a Steps array, the
    /// original JSON is returned with zero totals; otherwise the JSON is re-serialized compactly,
    /// and callers ignore it unless changed is true.
    /// </summary>
    private static (bool changed, string json) EnsureSlugsAreUniqueForProcessJson(string json,
        out int totalSteps,
        out int totalActions)
    {
        var changed = false;
        var stepSlugs = new List<string>();
        var actionSlugs = new List<string>();
        var process = ISerializationExtensionMethods.ParseJson(json);
        totalSteps = 0;
        totalActions = 0;
        // Step and action slugs are tracked in separate lists, so a step and an action may share a
        // slug. Action slugs are tracked across the whole process, not per step.
        if (process["Steps"] is not JArray steps)
        {
            return (false, json);
        }

        foreach (var step in steps.Children())
        {
            totalSteps++;
            var slug = step.Value<string>("Slug");
            // List.Contains is a linear scan, so the cost grows with the square of the number of
            // slugs.
            if (stepSlugs.Contains(slug))
            {
                // The uniquifier checks candidates against the slugs already taken. The new slug
                // is recorded too, so later duplicates avoid it.
                var newSlug = Uniquifier.UniquifyString(slug, stepSlugs.Contains);
                step["Slug"] = newSlug;
                changed = true;
                stepSlugs.Add(newSlug);
            }
            else
            {
                stepSlugs.Add(slug!);
            }

            // A step without an Actions array still counts toward totalSteps.
            if (step["Actions"] is not JArray actions)
                continue;

            foreach (var action in actions)
            {
                totalActions++;
                var actionSlug = action.Value<string>("Slug");
                if (actionSlugs.Contains(actionSlug))
                {
                    var newSlug = Uniquifier.UniquifyString(actionSlug, actionSlugs.Contains);
                    action["Slug"] = newSlug;
                    changed = true;
                    actionSlugs.Add(newSlug);
                }
                else
                {
                    actionSlugs.Add(actionSlug!);
                }
            }
        }

        var jsonOut = JsonConvert.SerializeObject(process, Formatting.None);
        return (changed, jsonOut);
    }

    /// <summary>
    /// Holds the Id and JSON read from one streamed row.
    /// </summary>
    private record ProcessDocument(string Id, string Json);
}
