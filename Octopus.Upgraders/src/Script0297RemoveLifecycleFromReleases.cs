/*
 * Removes LifecycleId from releases in both places it is kept: the property is stripped from
 * exported Release documents, and the column is dropped from the Release table.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0297RemoveLifecycleFromReleases : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        var files = exportSet.GetAll("Release").ToList();

        foreach (var file in files)
        {
            var doc = file.ParseJson();
            // Only documents that contain the property are rewritten. All other files stay as they
            // were.
            if (doc.ContainsKey("LifecycleId"))
            {
                doc.Remove("LifecycleId");
                exportSet.SaveExportSetFile(file.DocumentId, doc.ToJsonString());
            }
        }
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The INFORMATION_SCHEMA check turns the drop into a no-op when the column is already
        // gone, so the statement can run again safely.
        commandExecutor.ExecuteNonQuery(
@"IF EXISTS(
  SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
  WHERE [TABLE_SCHEMA] = 'dbo' AND [TABLE_NAME] = 'Release' AND [COLUMN_NAME] = 'LifecycleId')
BEGIN
  ALTER TABLE [Release] DROP COLUMN [LifecycleId]
END");
    }
}
