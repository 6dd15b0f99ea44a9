/*
 * Inserts a behavioural-telemetry row into Configuration whose JSON holds only an Endpoint. The
 * export set is left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0301AddBehaviouralTelemetryDefaultConfiguration : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Nothing checks for an existing row before the insert. The doubled quotes in the verbatim
        // string become plain JSON quotes.
        commandExecutor.ExecuteNonQuery(@"
DECLARE @RetentionId nvarchar(50) = 'behavioural-telemetry'

INSERT INTO [dbo].[Configuration] ([Id],[JSON])
VALUES (@RetentionId, '{""Endpoint"": ""https://telemetry.example/api/ProcessEvent"" }')");
    }
}
