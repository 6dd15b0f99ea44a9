/*
 * Adds DataVersion and LastModified columns to OctopusServerNode, fills LastModified with the
 * lowest datetimeoffset value, makes it NOT NULL and drops the JSON column.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0448NormalizeOctopusServerNode : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // SQL Server fills a ROWVERSION column for existing rows and changes it on each
            // update, so that column can be NOT NULL at once. LastModified has no source value, so
            // it starts nullable.
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - OctopusServerNode: Adding new columns to OctopusServerNode table'

ALTER TABLE [dbo].[OctopusServerNode] ADD
    [DataVersion] ROWVERSION NOT NULL,
    [LastModified] [datetimeoffset](7) NULL -- Set to non-nullable later");

            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - OctopusServerNode: Populating new columns'

UPDATE [dbo].[OctopusServerNode]
SET [LastModified] = '0001-01-01 00:00:00';");

            // LastModified can become NOT NULL only because the previous update filled every row.
            // No values are copied out of the JSON column before it is dropped.
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - OctopusServerNode: Cleaning up'

ALTER TABLE [dbo].[OctopusServerNode] ALTER COLUMN [LastModified] datetimeoffset(7) NOT NULL;
ALTER TABLE [dbo].[OctopusServerNode] DROP COLUMN [JSON];");
        }
    }
}
