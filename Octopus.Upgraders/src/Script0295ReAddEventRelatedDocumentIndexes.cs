using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// Rebuilds the EventRelatedDocument indexes so their names and columns match this definition.
/// </summary>
public class Script0295ReAddEventRelatedDocumentIndexes : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        // There are no data changes for this upgrade script.
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Drop the index if it exists so that with the new version of the script, the index can be created with
        // a correct name
        commandExecutor.ExecuteNonQuery("DROP INDEX IF EXISTS [IX_EventRelatedDocument_RelatedDocumentIdPrefix] ON [dbo].[EventRelatedDocument]");
        commandExecutor.ExecuteNonQuery(@"
            CREATE NONCLUSTERED INDEX [IX_EventRelatedDocument_RelatedDocumentIdPrefix] ON [dbo].[EventRelatedDocument]
                (
                [RelatedDocumentIdPrefix]
                ) INCLUDE ([RelatedDocumentId], [EventId])");
        commandExecutor.ExecuteNonQuery("DROP INDEX IF EXISTS [IX_EventRelatedDocument_EventId_RelatedDocumentIdPrefix] ON [dbo].[EventRelatedDocument]");
        commandExecutor.ExecuteNonQuery(@"
            CREATE NONCLUSTERED INDEX [IX_EventRelatedDocument_EventId_RelatedDocumentIdPrefix] ON [dbo].[EventRelatedDocument]
                (
                [EventId],
            [RelatedDocumentIdPrefix]
            ) INCLUDE ([RelatedDocumentId])");
        // The EventId-only index is dropped because the composite index above leads with EventId
        // and covers the same lookups.
        commandExecutor.ExecuteNonQuery("DROP INDEX IF EXISTS [IX_EventRelatedDocument_EventId] ON [dbo].[EventRelatedDocument]");
    }
}
