using DbUp.Engine.Output;
using Microsoft.Data.SqlClient;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0330AddCreatedDateToSqlHalibutQueue : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            //nothing to do
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Adds a Created column to the message queue. The default constraint fills existing rows
            // and is dropped again once the column exists.
            commandExecutor.ExecuteNonQuery(
                "\nALTER TABLE dbo.HalibutMessageQueueItem ADD\n\tCreated datetimeoffset(7) NOT NULL CONSTRAINT DF_HalibutMessageQueueItem_Created DEFAULT GETDATE()\n\n    ALTER TABLE dbo.HalibutMessageQueueItem DROP CONSTRAINT DF_HalibutMessageQueueItem_Created \n");
        }
    }
}
