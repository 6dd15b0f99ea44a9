/*
 * Renames system tag sets called "Target Tags" to "[System] Target Tags" and rewrites the
 * CanonicalName prefix of their tags inside the JSON column, logging how many rows changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    // ReSharper disable once InconsistentNaming
    public class Script0709RenameTargetTagsToSystemTargetTags : UpgradeScript
    {
        private const string OldTagSetName = "Target Tags";
        private const string NewTagSetName = "[System] Target Tags";

        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The JSON is edited as plain text, so "Target Tags/web" becomes "[System] Target
            // Tags/web". Only JSON written with no space after the colon matches. Renamed rows no
            // longer match @oldName, so a second run updates nothing.
            var rowsAffected = commandExecutor.ExecuteNonQuery(@"
                UPDATE TagSet
                SET Name = @newName,
                    JSON = REPLACE(JSON, '""CanonicalName"":""Target Tags/', '""CanonicalName"":""[System] Target Tags/')
                WHERE Name = @oldName AND IsSystem = 1",
                new System.Collections.Generic.Dictionary<string, object>
                {
                    { "oldName", OldTagSetName },
                    { "newName", NewTagSetName }
                });

            // Zero affected rows is not treated as an error; it is only logged.
            if (rowsAffected > 0)
            {
                log.LogInformation($"Renamed {rowsAffected} system TagSet(s) from '{OldTagSetName}' to '{NewTagSetName}'");
            }
            else
            {
                log.LogInformation($"No system TagSets named '{OldTagSetName}' found to rename");
            }
        }
    }
}
