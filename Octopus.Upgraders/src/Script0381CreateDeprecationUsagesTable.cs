/*
 * Creates the DeprecationUsage table, clustered on an NVARCHAR(50) Id and holding an integer
 * Usages count.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0381CreateDeprecationUsagesTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // SQL Server changes a ROWVERSION column on every insert and update. DataVersion and
        // LastModified are dropped again by
        // Script0383RemoveDataVersionAndLastModifiedFromDeprecationUsage.
        commandExecutor.ExecuteNonQuery(@"
CREATE TABLE [dbo].[DeprecationUsage] (
    [Id]            NVARCHAR (50)      NOT NULL CONSTRAINT [PK_DeprecationUsage_Id] PRIMARY KEY CLUSTERED,
    [Usages]        INT                NOT NULL,
    [LastModified]  DATETIMEOFFSET (7) NOT NULL,
    [DataVersion]   ROWVERSION         NOT NULL
)");
    }
}
