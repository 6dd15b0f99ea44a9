/*
 * Adds a required BusinessProcessState column to ServerTaskApproval. Existing rows get
 * 'InProgress' from the named default constraint, which stays in place, so later inserts without a
 * value also get 'InProgress'. Export sets need no change.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.CommonUpgraders;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0342UpdateServerTaskApprovalForLrbp : UpgradeScript
    {
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery("""
                                            ALTER TABLE [ServerTaskApproval]
                                            ADD [BusinessProcessState] NVARCHAR(10) NOT NULL CONSTRAINT DF_ServerTaskApproval_BusinessProcessState DEFAULT 'InProgress'
                                            """);
        }

        public override void UpgradeExportSet(Upgraders.ExportSet.IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
    }
}
