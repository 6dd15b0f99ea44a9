/*
 * Replaces the boolean Allowed column of EvaluatedCompliancePolicyRule with a text Verdict column
 * and carries existing values across.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0591AddCompliancePolicyVerdict : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The temporary default lets a NOT NULL column be added to a table that already has rows.
        commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] ADD [Verdict] [nvarchar](100) NOT NULL CONSTRAINT [DF_EvaluatedCompliancePolicyRule_Verdict] DEFAULT ''");
        // Allowed = 1 becomes 'allowed'; 0 or NULL becomes 'denied', because IIF treats an unknown
        // comparison as false.
        commandExecutor.ExecuteNonQuery("UPDATE [dbo].[EvaluatedCompliancePolicyRule] SET [Verdict] = IIF([Allowed] = 1, 'allowed', 'denied');");
        // This must run after the backfill. Once the default is gone, later inserts must supply
        // Verdict.
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] DROP COLUMN [Allowed];
ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] DROP CONSTRAINT [DF_EvaluatedCompliancePolicyRule_Verdict];");
    }
}
