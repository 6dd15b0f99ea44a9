/*
 * Gives each runbook's RunRetentionPolicy JSON a Type of Default, Forever or Count, worked out
 * from ShouldKeepForever, QuantityToKeep and Unit. The export-set path parses every Runbook file,
 * sets the Type and saves the file back. The SQL path makes the change with three UPDATE
 * statements whose order matters, because later statements overwrite the Default written by the
 * first.
 */
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0619AddTypeDiscriminatorToRunbookRetentionPolicy : UpgradeScript
{
    const string RunbookTable = "Runbook";
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        foreach (var file in exportSet.GetAll(RunbookTable))
        {
            var parsedJson = file.ParseJson();
            var retentionPolicy = parsedJson!["RunRetentionPolicy"];

            // An empty policy object has no fields to derive a Type from, so it gets Default.
            if (!retentionPolicy.HasValues)
            {
                retentionPolicy["Type"] = "Default";
            }
            else
            {
                // A policy that already has a Type is skipped, and the continue also skips saving
                // that file.
                if (retentionPolicy["Type"] != null)
                    continue;

                var shouldKeepForever = retentionPolicy.Value<bool>("ShouldKeepForever");
                var quantityToKeep = retentionPolicy.Value<int?>("QuantityToKeep");
                var unit = retentionPolicy.Value<string?>("Unit");

                // QuantityToKeep 0 gives Forever, 100 with Unit Items gives Default, 100 with Unit
                // Days gives Count, and 30 gives Count. A missing quantity falls back to
                // ShouldKeepForever.
                retentionPolicy["Type"] = quantityToKeep switch
                {
                    null => shouldKeepForever ? "Forever" : "Default",
                    0 => "Forever",
                    100 when unit != "Days" => "Default",
                    _ => "Count"
                };
            }
            // The changed JSON is written back under the same document ID.
            exportSet.SaveExportSetFile(file.DocumentId, parsedJson.ToJsonString());
        }
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        log.LogInformation("Adding Type discriminator to RunRetentionPolicy JSON in Runbook table");
        
        // Update default properties
        var updateDefaultRetentionPolicyTypeForRunbooksSql =
            @"    UPDATE Runbook
    SET Json = JSON_MODIFY(Json, '$.RunRetentionPolicy.Type', 'Default')
    WHERE JSON_VALUE(Json, '$.RunRetentionPolicy.Type') Is NULL ";

        commandExecutor.ExecuteNonQuery(updateDefaultRetentionPolicyTypeForRunbooksSql);
        
        // Update Days to Count properties
        var updateRetentionPolicyTypeFromDaysForRunbooksSql =
            @"    UPDATE Runbook
    SET Json = JSON_MODIFY(Json, '$.RunRetentionPolicy.Type', 'Count')
    WHERE JSON_VALUE(Json, '$.RunRetentionPolicy.QuantityToKeep') > 0
    AND (JSON_VALUE(Json, '$.RunRetentionPolicy.QuantityToKeep') != 100 OR JSON_VALUE(Json, '$.RunRetentionPolicy.Unit') != 'Items')";

        // This matches any positive quantity except the 100-Items case, so 30 Days and 100 Days
        // both become Count.
        commandExecutor.ExecuteNonQuery(updateRetentionPolicyTypeFromDaysForRunbooksSql);
        
        // Update Forever when QuantityToKeep is 0 or ShouldKeepForever is true
        var updateRetentionPolicyTypeForeverForRunbooksSql =
            @"    UPDATE Runbook
    SET Json = JSON_MODIFY(Json, '$.RunRetentionPolicy.Type', 'Forever')
    WHERE JSON_VALUE(Json, '$.RunRetentionPolicy.QuantityToKeep') = 0
    OR JSON_VALUE(Json, '$.RunRetentionPolicy.ShouldKeepForever') = 'true'";

        // This runs last, so Forever replaces any Default or Count set by the earlier statements.
        commandExecutor.ExecuteNonQuery(updateRetentionPolicyTypeForeverForRunbooksSql);
    }
}
