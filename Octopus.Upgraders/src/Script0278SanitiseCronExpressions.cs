/*
 * Rewrites stored cron expressions into a normalised form in which month and day-of-week fields
 * are written as three-letter names. For each CronSource (machine policy health-check crons and
 * project trigger filters), the SQL path selects each row's expression by JSON path and runs it
 * through CronMethods.SanitizeCron. It writes the result back with JSON_MODIFY only when the text
 * changed. SanitizeCron parses six- or seven-field expressions with NCrontab.Advanced and rebuilds
 * each field from the parsed filters; any other input, or input that fails to parse, comes back
 * unchanged. The export set is left as it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DbUp.Engine.Output;
using JetBrains.Annotations;
using NCrontab.Advanced;
using NCrontab.Advanced.Enumerations;
using NCrontab.Advanced.Filters;
using NCrontab.Advanced.Interfaces;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0278SanitiseCronExpressions : UpgradeScript
    {
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            foreach (var source in sources)
            {
                // The update delegate is built once per source and reused for every row of that
                // table.
                var command = source.UpdateFunc(commandExecutor);
                // ToList reads all rows before any update runs, so no update executes while the
                // select is still being read.
                var records = commandExecutor.Stream(source.SelectSql, record => new CronRecord((string)record["Id"], (string)record["Expression"]))
                                             .ToList();

                records.ForEach(r =>
                {
                    try
                    {
                        UpgradeDocumentAndSave(command, r);
                    }
                    catch (Exception e)
                    {
                        // After the warning the exception is rethrown, so it propagates out of
                        // UpgradeSql and no further rows or sources are processed.
                        log.LogWarning("Skipping Cron Update for " + r.Id + ", due to error: " + e.Message);
                        throw;
                    }
                });
            }
        }

        static void UpgradeDocumentAndSave(UpdateCron update, CronRecord record)
        {
            // An expression that comes back identical causes no write; this includes unparseable
            // ones that SanitizeCron returns as they were.
            var sanitized = CronMethods.SanitizeCron(record.Expression);
            if (sanitized != record.Expression)
                update(record.Id, sanitized);
        }

        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // Export set upgrade not required for this change.
        }

        /// <summary>
        /// Each entry names a table and the JSON path of its cron string inside the JSON column;
        /// both are spliced directly into the SQL text.
        /// </summary>
        readonly CronSource[] sources = new[] { 
            new CronSource("MachinePolicy", "$.MachineHealthCheckPolicy.HealthCheckCron"),
            new CronSource("ProjectTrigger", "$.Filter.CronExpression") };

        class CronSource {
            public CronSource(string table, string path)
            {
                TableName = table;
                JsonPath = path;
            }

            string TableName{ get; }
            string JsonPath { get; }
            /// <summary>
            /// JSON_VALUE extracts the expression for each row; rows where the path is absent yield
            /// NULL and are dropped by the outer query.
            /// </summary>
            public string SelectSql => $@"
SELECT * FROM (
	SELECT [Id], JSON_VALUE([JSON], '{JsonPath}') as Expression 
    FROM [dbo].[{TableName}]
) as x WHERE Expression IS NOT NULL";

            public UpdateCron UpdateFunc(IDbCommandExecutor commandExecutor)
            {
                var updateSQl = $@"
UPDATE [dbo].[{TableName}] 
SET [JSON] = JSON_MODIFY([JSON], '{JsonPath}', @expression) 
WHERE [Id] = @id";
                // The returned closure captures the executor and the SQL text; the id and the new
                // expression are passed as parameters.
                return (id, expression) => 
                    commandExecutor.ExecuteNonQuery(updateSQl, new Dictionary<string, object>{  { "expression", expression }, { "id", id } });
            }
        }

        delegate void UpdateCron(string id, string expression);

        class CronRecord {
            public CronRecord(string id, string expression)
            {
                Id = id;
                Expression = expression;
            }

            public string Id { get; }
            public string Expression { get; }
        }


        static class CronMethods
        {
            /// <summary>
            /// Inverts the library's table that maps each DayOfWeek to its cron number, so a number
            /// taken from a parsed filter can be turned back into a DayOfWeek.
            /// </summary>
            static readonly Dictionary<int, DayOfWeek> CronDayOfWeek = Constants.CronDays
                .Select(x => new KeyValuePair<int, DayOfWeek>(x.Value, x.Key)).ToDictionary(x => x.Key, x => x.Value);

            public static string SanitizeCron(string? expression)
            {
                if (!string.IsNullOrWhiteSpace(expression))
                {
                    try
                    {
                        // The field count decides the format. Empty entries are dropped, so
                        // repeated spaces do not add fields. A five-field expression, or any other
                        // count, falls through and is returned unchanged.
                        var countSpaces = expression!.Split(separator: new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        switch (countSpaces.Length)
                        {
                            case 6:
                                return Sanitize(CrontabSchedule.Parse(expression, CronStringFormat.WithSeconds));
                            case 7:
                                return Sanitize(CrontabSchedule.Parse(expression, CronStringFormat.WithSecondsAndYears));
                        }
                    }
                    catch (Exception)
                    {
                        // Silently drop, if can't do much about this expression, or it wouldn't have made it in the first place.
                    }
                }

                // Reached for null or blank input, for field counts other than six or seven, and
                // after a parse failure; all of these return the original text.
                return expression;
            }

            /// <summary>
            /// Writes fields in cron order: seconds first when the format has them, then minute,
            /// hour, day, month and day of week, and the year last when the format has years.
            /// Fields are joined by single spaces.
            /// </summary>
            static string Sanitize(CrontabSchedule schedule)
            {
                var items = new List<string>();

                if (schedule.Format == CronStringFormat.WithSeconds || schedule.Format == CronStringFormat.WithSecondsAndYears)
                    items.Add(
                        GetFilterString(schedule, CrontabFieldKind.Second));

                items.Add(
                    GetFilterString(schedule, CrontabFieldKind.Minute));
                items.Add(
                    GetFilterString(schedule, CrontabFieldKind.Hour));
                items.Add(
                    GetFilterString(schedule, CrontabFieldKind.Day));
                items.Add(
                    GetFilterString(schedule, CrontabFieldKind.Month, ToThreeLetterMonth));
                items.Add(GetFilterString(schedule, CrontabFieldKind.DayOfWeek, ToThreeLetterDay));

                if (schedule.Format == CronStringFormat.WithYears ||
                    schedule.Format == CronStringFormat.WithSecondsAndYears)
                    items.Add(
                        GetFilterString(schedule, CrontabFieldKind.Year));


                return string.Join(" ", items.ToArray());
            }


            static string DayName(int day)
            {
                // The modulo makes 7 and 0 look up the same entry. Names come from the invariant
                // culture, so the output does not depend on the server's language.
                return global::System.Globalization.DateTimeFormatInfo.InvariantInfo!.GetAbbreviatedDayName(CronDayOfWeek[day % 7]);
            }

            /// <summary>
            /// Specific values and ranges become abbreviated day names, and nth-weekday filters
            /// keep their week number after '#'. Any other filter kind falls back to the filter's
            /// own ToString text.
            /// </summary>
            static string ToThreeLetterDay(ICronFilter filter)
            {
                switch (filter)
                {
                    case SpecificFilter sf:
                        return DayName(sf.SpecificValue);
                    case RangeFilter rf:
                        return DayName(rf.Start) + "-" + DayName(rf.End);
                    case SpecificDayOfWeekInMonthFilter fw:
                        return DayName(fw.DayOfWeek) + $"#{fw.WeekNumber}";
                    default:
                        return filter.ToString()!;
                }
            }

            static string MonthName(int month)
            {
                // With the invariant culture, 1 gives "Jan" and 12 gives "Dec".
                return global::System.Globalization.DateTimeFormatInfo.InvariantInfo!.GetAbbreviatedMonthName(month);
            }

            /// <summary>
            /// A range filter from 1 to 3 becomes "Jan-Mar"; other filter kinds keep their own
            /// text.
            /// </summary>
            static string ToThreeLetterMonth(ICronFilter filter)
            {
                switch (filter)
                {
                    case SpecificFilter sf:
                        return MonthName(sf.SpecificValue);
                    case RangeFilter rf:
                        return MonthName(rf.Start) + "-" + MonthName(rf.End);
                    default:
                        return filter.ToString()!;
                }
            }

            /// <summary>
            /// Joins every filter of the given field kind with commas, passing each through func
            /// when one is given. For example, specific month filters 1 and 6 become "Jan,Jun".
            /// </summary>
            static string GetFilterString(CrontabSchedule schedule, CrontabFieldKind kind, [CanBeNull] Func<ICronFilter, string> func = null)
            {
                return
                    string.Join(",",
                        schedule.Filters.Where(x => x.Key == kind)
                            .SelectMany(x =>
                                x.Value.Select(y => func != null ? func(y) : y.ToString()!))
                            .ToArray());
            }
        }
    }
}
