/*
 * Adds a required ViolationAction column to both evaluated compliance policy tables in SQL and
 * leaves export sets untouched.
 */
using DbUp.Engine;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
namespace Octopus.Upgraders.UpgradeScripts;

internal class Script0606AddCompliancePolicyViolationAction : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        
    }
    
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Each ADD has a named DEFAULT of 'block'. Existing rows get that value, so the NOT NULL
        // column can be added to populated tables in one statement.
        commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[EvaluatedCompliancePolicyTarget] ADD [ViolationAction] [nvarchar](50) NOT NULL CONSTRAINT [DF_EvaluatedCompliancePolicyTarget_ViolationAction] DEFAULT 'block'
ALTER TABLE [dbo].[EvaluatedCompliancePolicyRule] ADD [ViolationAction] [nvarchar](50) NOT NULL CONSTRAINT [DF_EvaluatedCompliancePolicyRule_ViolationAction] DEFAULT 'block'");
    }
}
