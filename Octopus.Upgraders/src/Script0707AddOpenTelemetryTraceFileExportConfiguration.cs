/*
 * Seeds one dbo.Configuration row that holds the default trace file export settings as JSON.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0707AddOpenTelemetryTraceFileExportConfiguration : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The doubled quotes are verbatim-string escapes that produce plain JSON quotes.
            // 104857600 is 100 × 1024 × 1024 bytes, and export starts disabled.
            commandExecutor.ExecuteNonQuery(@"
                DECLARE @OpenTelemetryTraceFileExportConfiguration nvarchar(50) = 'opentelemetry-trace-file-export'

                -- Default to 100MB and disable 'days to retain' (0 means no cleanup) --
                INSERT INTO [dbo].[Configuration] ([Id],[JSON])
                VALUES (@OpenTelemetryTraceFileExportConfiguration, '{""Enabled"":false,""MaxStorageSizeBytes"":104857600,""RetentionDays"":0}')");
        }
    }
}
