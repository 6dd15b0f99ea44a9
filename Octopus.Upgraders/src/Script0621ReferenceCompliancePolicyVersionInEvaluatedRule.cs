using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

// ReSharper disable InconsistentNaming - mirror the naming used throughout the dacpac schemas

namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// Replaces the copied policy fields on each evaluated rule with a reference to the matching
/// CompliancePolicyVersion row.
/// </summary>
public class Script0621ReferenceCompliancePolicyVersionInEvaluatedRule : UpgradeScript
{
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The temporary empty default lets a NOT NULL column be added to a table that already has
        // rows.
        commandExecutor.ExecuteNonQuery(
            "ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] ADD [PolicyVersionId] [nvarchar](50) NOT NULL CONSTRAINT [DF_EvaluatedCompliancePolicyRule_PolicyVersionId] DEFAULT ''");
        
        // Populate PolicyVersionId by joining to CompliancePolicyVersion for the policy slug and matching version.
        commandExecutor.ExecuteNonQuery(
            @"UPDATE rules SET PolicyVersionId = v.Id
FROM [dbo].[EvaluatedCompliancePolicyRule] rules
    INNER JOIN [dbo].[CompliancePolicyVersion] v ON v.PolicySlug = rules.Slug AND v.Version = rules.Version");
        
        // Remove any rows that don't have a matching PolicyVersion
        commandExecutor.ExecuteNonQuery(
            "DELETE FROM [dbo].[EvaluatedCompliancePolicyRule] WHERE [PolicyVersionId] = ''");
        
        // Drop temporary default constraint
        commandExecutor.ExecuteNonQuery(
            "ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] DROP CONSTRAINT [DF_EvaluatedCompliancePolicyRule_PolicyVersionId];");
        
        // Drop now-redundant columns Name/Slug/etc are moved to CompliancePolicyVersion
        commandExecutor.ExecuteNonQuery(
            @"ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] DROP COLUMN IF EXISTS [Name];
ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] DROP COLUMN IF EXISTS [Slug];
ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] DROP COLUMN IF EXISTS [GitRef];
ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] DROP COLUMN IF EXISTS [GitCommit];
ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] DROP COLUMN IF EXISTS [Conditions];

ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] DROP CONSTRAINT IF EXISTS [DF_EvaluatedCompliancePolicyRule_Version];
ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] DROP COLUMN IF EXISTS [Version];");
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // Compliance tables are not exported to the bootstrap tarball, so this is a no-op.
    }
}
