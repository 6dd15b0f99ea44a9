/*
 * Creates the IndexRebuild table, with one row per index rebuild. Export sets are not touched, and
 * Script0373AddDatabaseMaintenance later drops this table again.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0371AddIndexRebuild : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        // StartTime, CompletedTime and FragmentationPercentageAfter allow NULL, while every other
        // column is required. DataVersion is a TIMESTAMP (rowversion) that SQL Server changes on
        // each write to the row.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[IndexRebuild]
(
	[Id] NVARCHAR(50) CONSTRAINT [PK_IndexRebuild_Id] PRIMARY KEY CLUSTERED,
	[State] NVARCHAR(20) NOT NULL,
    [SchemaName] NVARCHAR(100) NOT NULL,
	[TableName] NVARCHAR(100) NOT NULL,
	[IndexName] NVARCHAR(100) NOT NULL,
	[StartTime] DATETIMEOFFSET(7) NULL,
	[CompletedTime] DATETIMEOFFSET(7) NULL,
	[FragmentationPercentageBefore] FLOAT NOT NULL,
	[FragmentationPercentageAfter] FLOAT NULL,
	[DataVersion] TIMESTAMP NOT NULL
)
");
    }
}
