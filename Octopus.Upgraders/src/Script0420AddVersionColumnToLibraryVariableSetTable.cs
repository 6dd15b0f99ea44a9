/*
 * Adds a NOT NULL integer Version column to LibraryVariableSet. The named default gives existing
 * rows 0, which SQL Server needs in order to add a NOT NULL column to a populated table.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0420AddVersionColumnToLibraryVariableSetTable : UpgradeScript
{
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(
            @"
            ALTER TABLE [dbo].[LibraryVariableSet] 
            ADD [Version] INT NOT NULL CONSTRAINT [DF_LibraryVariableSet_Version] DEFAULT (0)
");
    }
    
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }
}
