/*
 * Creates an empty IndexUsage table that holds a JSON document per Id, which is an nvarchar(256)
 * clustered primary key. No data is migrated and the export set is left unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0332CreateIndexUsageTable : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // no changes needed in this export
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Unlike most tables here, it has no SpaceId or LastModified column.
            commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[IndexUsage] (
    [Id] [nvarchar](256) NOT NULL,
    [JSON] [nvarchar](max) NOT NULL,
    CONSTRAINT [PK_IndexUsage_Id] PRIMARY KEY CLUSTERED 
    (
        [Id] ASC
    ) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
)");
        }
    }
}
