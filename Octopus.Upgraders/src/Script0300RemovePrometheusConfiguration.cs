/*
 * Deletes the prometheus-metrics row from the Configuration table. The export set is left
 * unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0300RemovePrometheusConfiguration : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // This is a parameterised delete. If no row has that id, nothing is removed and the
        // command still completes.
        var sql = "DELETE FROM Configuration WHERE Id = @id";
        var parameters = new Dictionary<string, object>
        {
            { "id", "prometheus-metrics" }
        };
        commandExecutor.ExecuteNonQuery(sql, parameters);
    }
}
