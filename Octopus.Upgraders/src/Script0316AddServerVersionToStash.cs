/*
 * Adds a required ServerVersion column to GitEntityStash rows and the matching property to
 * exported stash documents. Existing stashes get the value 2 in both places.
 */
using System.Collections.Generic;
using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

// ReSharper disable once InconsistentNaming
internal class Script0316AddServerVersionToStash : UpgradeScript
{
    private readonly int defaultServerVersion = 2;

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // Each exported stash file is parsed, stamped with the version and saved back under its
        // own document id. If there are no stash files, the loop does nothing.
        foreach (var exportSetFile in exportSet.GetAll("GitEntityStash"))
        {
            var json = exportSetFile.ParseJson();

            json["ServerVersion"] = defaultServerVersion;

            exportSet.SaveExportSetFile(exportSetFile.DocumentId, json.ToJsonString());
        }
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The column is added as nullable, filled in, and only then made NOT NULL. Adding it as
        // NOT NULL with no default would fail on a table that already has rows.
        commandExecutor.ExecuteNonQuery($@"ALTER TABLE [dbo].[GitEntityStash] ADD [ServerVersion] INT NULL");

        commandExecutor.ExecuteNonQuery($"UPDATE [dbo].[GitEntityStash] SET [ServerVersion] = @Version",
            new Dictionary<string, object> { { "Version", defaultServerVersion } });
        commandExecutor.ExecuteNonQuery($@"ALTER TABLE [dbo].[GitEntityStash] ALTER COLUMN [ServerVersion] INT NOT NULL");
    }
}
