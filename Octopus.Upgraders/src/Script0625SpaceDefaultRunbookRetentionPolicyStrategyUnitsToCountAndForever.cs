/*
 * Renames runbook retention strategies, KeepAll to Forever and KeepLimited to Count. It does this
 * both in RetentionDefault export documents and in the RetentionDefault table. The export path
 * parses each document and rewrites Strategy only for RunbookRetention entries. The SQL path does
 * the same with two UPDATE statements.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Newtonsoft.Json.Linq;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0625SpaceDefaultRunbookRetentionPolicyStrategyUnitsToCountAndForever : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            var retentionDefaults = exportSet.GetAll("RetentionDefault");

            foreach (var retentionDefault in retentionDefaults)
            {
                var json = retentionDefault.ParseJson();

                var valuesUpdated = false;

                var retentionType = json["RetentionType"]!.ToString();
                // Strategy is captured before any change, so both checks below test the original
                // value and at most one rename applies.
                var strategy = json["Strategy"]!.ToString();

                if (retentionType != "RunbookRetention") continue;

                if (strategy == "KeepAll")
                {
                    json["Strategy"] = "Forever";
                    valuesUpdated = true;
                }

                if (strategy == "KeepLimited")
                {
                    json["Strategy"] = "Count";
                    valuesUpdated = true;
                }

                // Only documents whose strategy changed are written back. Those already set to
                // Forever or Count, or to other values, are skipped.
                if (valuesUpdated) exportSet.SaveExportSetFile(retentionDefault.DocumentId, json.ToJsonString());
            }
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // The two UPDATEs can run in either order, since neither new value matches the other
            // statement's WHERE value.
            commandExecutor.ExecuteNonQuery("UPDATE [dbo].[RetentionDefault] SET [Strategy]='Count' WHERE [Strategy]='KeepLimited' AND [RetentionType]='RunbookRetention'");
            commandExecutor.ExecuteNonQuery("UPDATE [dbo].[RetentionDefault] SET [Strategy]='Forever' WHERE [Strategy]='KeepAll' AND [RetentionType]='RunbookRetention'");
        }
    }
}
