/*
 * Inserts a Configuration row with Id 'retention-default' whose JSON sets RetentionDays to null;
 * the doubled quotes are C# verbatim-string escapes for the JSON's double quotes. Export sets are
 * unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0277AddRetentionDefaultConfiguration : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"
DECLARE @RetentionId nvarchar(50) = 'retention-default'

INSERT INTO [dbo].[Configuration] ([Id],[JSON])
VALUES (@RetentionId, '{""RetentionDays"": null, ""Id"": ""' + @RetentionId + '"" }')");
        }
    }
}
