/*
 * Creates the DeletedSpacesCleanup table, which stores NVARCHAR(MAX) Data under a bigint Id, and
 * does nothing to export sets.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0702CreateDeletedSpacesCleanupTable : UpgradeScript
{
    /// <summary>
    /// Id has no IDENTITY, so code that inserts rows must supply each key itself; the clustered
    /// primary key rejects duplicates.
    /// </summary>
    private const string CreateTable = @"CREATE TABLE [dbo].[DeletedSpacesCleanup] (
    [Id] BIGINT NOT NULL,
    [Data] NVARCHAR(MAX) NOT NULL,
    CONSTRAINT [PK_DeletedSpacesCleanup] PRIMARY KEY CLUSTERED ([Id])
)";

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // no individual export set upgrades
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(CreateTable);
    }
}
