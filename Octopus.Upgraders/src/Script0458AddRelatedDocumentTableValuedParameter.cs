/*
 * Creates the RelatedDocumentTableValuedParameter table type, with four NVARCHAR(400) columns,
 * unless a table type with that name already exists.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0458AddRelatedDocumentTableValuedParameter : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The check matches sys.table_types by name only, in any schema, so running it again skips
        // creation.
        commandExecutor.ExecuteNonQuery(@"IF NOT EXISTS (SELECT NULL FROM sys.table_types WHERE name = 'RelatedDocumentTableValuedParameter')
    CREATE TYPE dbo.RelatedDocumentTableValuedParameter AS TABLE ([DocumentId] NVARCHAR(400), [DocumentTable] NVARCHAR(400), [ReferenceId] NVARCHAR(400), [ReferenceTable] NVARCHAR(400))");
    }
}
