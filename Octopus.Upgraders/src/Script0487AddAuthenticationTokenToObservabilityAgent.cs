/*
 * Replaces the ObservabilityAgent Thumbprint column with a required, unique
 * AuthenticationTokenHashed column in SQL, deleting every existing agent first; export sets are
 * untouched.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

[UpgradeScript(4, 8, ReleasedVersion = "2026.2.34424")]
public class Script0487AddAuthenticationTokenToObservabilityAgent : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        return;
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        //language=T-SQL
        commandExecutor.ExecuteNonQuery(@"DELETE FROM [dbo].[ObservabilityAgent];       
ALTER TABLE [dbo].[ObservabilityAgent] DROP COLUMN Thumbprint;
ALTER TABLE [dbo].[ObservabilityAgent] ADD AuthenticationTokenHashed NVARCHAR(200) NOT NULL;");
        
        commandExecutor.ExecuteNonQuery("""
ALTER TABLE [dbo].[ObservabilityAgent] ADD CONSTRAINT [UQ_ObservabilityAgentAuthenticationTokenUnique] UNIQUE
(
    [AuthenticationTokenHashed]
);
""");
        
    }
}
