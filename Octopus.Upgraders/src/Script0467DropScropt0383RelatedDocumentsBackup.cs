/*
 * Drops the dbo.Script0383_RelatedDocuments_backup table in the SQL upgrade if it exists; the
 * export-set step is empty.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0467DropScropt0383RelatedDocumentsBackup : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Checking both the name and the dbo schema lets the script succeed whether or not the
            // table is present.
            commandExecutor.ExecuteNonQuery(@"IF EXISTS(SELECT [name] FROM sys.tables WHERE [name] = 'Script0383_RelatedDocuments_backup' AND [schema_id] = SCHEMA_ID('dbo'))
BEGIN
  DROP TABLE [dbo].[Script0383_RelatedDocuments_backup]
END");
        }
    }
}
