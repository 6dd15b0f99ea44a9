/*
 * Builds a nonclustered index on VariableSet.OwnerId.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0437AddVariableSetOwnerIdIndex : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Dropping the index first, if present, lets the script run whether or not the index
        // exists, and any earlier definition is replaced.
        commandExecutor.ExecuteNonQuery(@"
DROP INDEX IF EXISTS [IX_VariableSet_OwnerId] ON [dbo].[VariableSet]
CREATE NONCLUSTERED INDEX [IX_VariableSet_OwnerId] ON [dbo].[VariableSet] ([OwnerId])
");
    }
}
