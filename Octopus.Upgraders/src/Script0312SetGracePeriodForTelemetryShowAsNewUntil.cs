/*
 * Sets ShowAsNewUntil in the telemetry configuration document. It uses the current time when the
 * upgrades configuration already includes statistics, and a date two weeks ahead when it does not.
 */
using System;
using System.Collections.Generic;
using Octopus.Core.Initialization;
using DbUp.Engine.Output;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0312SetGracePeriodForTelemetryShowAsNewUntil : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // This is true only when IncludeStatistics reads 'true', in any letter case. ISNULL turns
        // a missing property into 'false'. A missing upgrades row gives null, and the ?. operator
        // carries that through to false.
        var includeStatistics = commandExecutor.ExecuteScalar<string>("SELECT ISNULL(JSON_VALUE(JSON, '$.IncludeStatistics'), 'false') FROM [dbo].[Configuration] where Id ='upgrades'")?.ToLower() == "true";
        var json = commandExecutor.ExecuteScalar<string>("SELECT JSON FROM [dbo].[Configuration] WHERE [Id] = 'telemetry'");
        if (string.IsNullOrWhiteSpace(json))
            return;

        var obj = JObject.Parse(json);
        // Example: with statistics off, the value is the current time plus 14 days; with
        // statistics on, it is the current time, a date that has already been reached.
        obj["ShowAsNewUntil"] = includeStatistics ? DateTimeOffset.Now : DateTimeOffset.Now.AddDays(14);
        commandExecutor.ExecuteNonQuery("UPDATE [dbo].[Configuration] SET JSON=@JSON WHERE Id=@Id",
            new Dictionary<string, object> { { "Id", "telemetry" }, { "JSON", obj.ToString(Formatting.None) } });
    }
}
