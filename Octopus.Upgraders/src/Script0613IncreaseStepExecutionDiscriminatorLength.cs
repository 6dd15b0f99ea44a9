/*
 * Widens the Discriminator column of Executions.StepExecutionBase to nvarchar(55) NOT NULL, first
 * dropping any default constraint on that column.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0613IncreaseStepExecutionDiscriminatorLength : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(
        IDbCommandExecutor db,
        IUpgradeLog log)
    {
        // The default constraint's name is not fixed in the script, so it is looked up in the
        // catalog by table and column and dropped through dynamic SQL. If none exists, @var0 stays
        // NULL and only the ALTER runs. The default is not recreated.
        db.ExecuteNonQuery(@"DECLARE @var0 sysname;
SELECT @var0 = [d].[name]
FROM [sys].[default_constraints] [d]
INNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]
WHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[StepExecutionBase]') AND [c].[name] = N'Discriminator');
IF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[StepExecutionBase] DROP CONSTRAINT [' + @var0 + '];');
ALTER TABLE [Executions].[StepExecutionBase] ALTER COLUMN [Discriminator] nvarchar(55) NOT NULL;");
    }
}
