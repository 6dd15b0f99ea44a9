/*
 * Deletes duplicate rows from dbo.RelatedDocument, keeping one row for each combination of Id,
 * Table, RelatedDocumentId and RelatedDocumentTable.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0519DeduplicateRelatedDocuments : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // ORDER BY (SELECT NULL) leaves the survivor arbitrary. For example, three identical rows
        // get numbers 1, 2 and 3, and rows 2 and 3 are deleted through the derived table.
        commandExecutor.ExecuteNonQuery("DELETE T FROM (\n    SELECT *, ROW_NUMBER() OVER (PARTITION BY [Id], [Table], [RelatedDocumentId], [RelatedDocumentTable] ORDER BY (SELECT NULL)) AS RowNumber\n    FROM [dbo].[RelatedDocument]\n) as T\nWHERE T.RowNumber > 1");
    }
}
