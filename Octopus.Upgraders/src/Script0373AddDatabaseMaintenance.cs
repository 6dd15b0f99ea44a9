/*
 * Replaces the IndexRebuild table with a DatabaseMaintenance table that keeps its details in a
 * JSON column along with a Created time and a State. The IndexUsage entry for the dropped primary
 * key is also removed.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0373AddDatabaseMaintenance : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("DROP TABLE [dbo].[IndexRebuild]");
        // This id matches the dropped table's primary key constraint, so removing it leaves no
        // IndexUsage row for an index that no longer exists.
        commandExecutor.ExecuteNonQuery("delete from IndexUsage where id = 'dbo.PK_IndexRebuild_Id'");

        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[DatabaseMaintenance]
(
	[Id] NVARCHAR(50) CONSTRAINT [PK_DatabaseMaintenance_Id] PRIMARY KEY CLUSTERED,
	[Created] DATETIMEOFFSET(7) NOT NULL,
	[State] NVARCHAR(50) NOT NULL,
	[JSON] NVARCHAR(MAX) NOT NULL,
	[DataVersion] TIMESTAMP NOT NULL
)
");
    }
}
