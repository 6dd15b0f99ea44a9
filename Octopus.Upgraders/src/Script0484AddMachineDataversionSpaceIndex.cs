/*
 * Adds a nonclustered index on Machine.SpaceId that carries DataVersion as an included column. A
 * query that filters by SpaceId and reads only DataVersion can then be answered from the index
 * without touching the table rows.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0484AddMachineDataversionSpaceIndex : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"CREATE NONCLUSTERED INDEX [IX_Machine_SpaceId_DataVersion] ON [dbo].[Machine]([SpaceId] ASC) INCLUDE ([DataVersion])");
        }
    }
}
