/*
 * Makes three Project columns non-nullable in SQL, each by filling its NULLs first and then
 * altering the column; the export-set path does nothing.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

[UpgradeScript(4, 8, ReleasedVersion = "2026.1.36869")]
public class Script0485ProjectNullability : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        return;
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        //language=T-SQL
        commandExecutor.ExecuteNonQuery(@"
UPDATE [dbo].[Project] SET [VariableSetId] = CONCAT('variableset-', [Id]) WHERE [VariableSetId] IS NULL;
ALTER TABLE [dbo].[Project] ALTER COLUMN [VariableSetId] nvarchar(150) NOT NULL;

UPDATE [dbo].[Project] SET [DeploymentProcessId] = CONCAT('deploymentprocess-', [Id]) WHERE [DeploymentProcessId] IS NULL;
ALTER TABLE [dbo].[Project] ALTER COLUMN [DeploymentProcessId] nvarchar(50) NOT NULL;

UPDATE [dbo].[Project] SET [IncludedLibraryVariableSetIds] = '||' WHERE [IncludedLibraryVariableSetIds] IS NULL;
ALTER TABLE [dbo].[Project] ALTER COLUMN [IncludedLibraryVariableSetIds] nvarchar(max) NOT NULL;");
    }
}
