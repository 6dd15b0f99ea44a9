/*
 * Adds a nonclustered index on dbo.Project keyed by IsDisabled and then SpaceId; the export set
 * step does nothing.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

// ReSharper disable once CheckNamespace
namespace Octopus.Upgraders.UpgradeScripts;

public class Script0489AddIsDisabledIndexToProject : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        // IsDisabled is the leading key, so queries that filter on IsDisabled alone, or on
        // IsDisabled and SpaceId together, can seek on this index.
        commandExecutor.ExecuteNonQuery(@"
                CREATE NONCLUSTERED INDEX IX_Project_IsDisabled_SpaceId
                ON dbo.Project (IsDisabled, SpaceId)
            ");
    }
}
