/*
 * Creates the RetentionDefault table, which holds named retention defaults per space; the unique
 * constraint on (RetentionType, SpaceId) allows at most one row per retention type in a space, and
 * SpaceId is indexed for per-space lookups.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0578CreateRetentionDefaultsTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The quantity and unit columns are nullable so a strategy can leave the ones it does not
        // use empty; DataVersion is a rowversion that SQL Server changes on every update of the
        // row.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[RetentionDefault] (
    [Id] [nvarchar](50) NOT NULL CONSTRAINT [PK_RetentionDefault_Id] PRIMARY KEY CLUSTERED,
    [SpaceId] [nvarchar](50) NOT NULL,
    [RetentionType] [nvarchar](50) NOT NULL,
    [Name] [nvarchar](200) NOT NULL,
    [Strategy] [nvarchar](50) NOT NULL,
    [LastModified] [datetimeoffset](7)  NOT NULL,
    [QuantityToKeep] [int],
    [RetentionUnit] [nvarchar](50),
    [QuantityOfPackagesToKeep] [int],
    [QuantityOfVersionsToKeep] [int],
    [PackageUnit] [nvarchar](50),
    [VersionUnit] [nvarchar](50),
    [DataVersion] [timestamp],
)

CREATE NONCLUSTERED INDEX [IX_RetentionDefault_SpaceId] ON [dbo].[RetentionDefault]
(
	[SpaceId] ASC
)

ALTER TABLE [dbo].[RetentionDefault] ADD  CONSTRAINT [UQ_RetentionDefaultUniqueRetentionTypePerSpace] UNIQUE NONCLUSTERED 
(
	[RetentionType] ASC,
	[SpaceId] ASC
)
");
    }
}
