/*
 * Adds a Type discriminator set to "Progression" to every lifecycle, both in the SQL Lifecycle
 * table and in each exported Lifecycle JSON document, so the two stored forms agree.
 */
using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0546AddingLifecycleTypeDiscriminator : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        var toMigrate = exportSet.GetAll("Lifecycle");
        foreach (var lifecycle in toMigrate)
        {
            var lifecycleJson = lifecycle.ParseJson();
            // Any existing Type value is overwritten, and the value matches the SQL default used
            // below.
            lifecycleJson["Type"] = "Progression";
            exportSet.SaveExportSetFile(lifecycle.DocumentId, lifecycleJson.ToJsonString());
        }
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The temporary default fills every existing row while the NOT NULL column is added;
        // dropping it straight afterwards means later inserts must supply Type themselves.
        commandExecutor.ExecuteNonQuery($@"ALTER TABLE dbo.Lifecycle
ADD [Type] nvarchar(50) NOT NULL CONSTRAINT DF_Lifecycle_Type DEFAULT 'Progression'
ALTER TABLE dbo.Lifecycle DROP CONSTRAINT DF_Lifecycle_Type");
    }
}
