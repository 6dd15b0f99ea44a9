/*
 * Sets [Executions].[ServerActionHandlerExecution].[Discriminator] to nvarchar(55) NOT NULL,
 * leaving export sets unchanged.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0702AddJiraServiceDeskActionHandlerExecution : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Any default constraint is dropped first, because SQL Server will not alter a column
        // bound to a default. The statement matches the first step of the child-deployment tables
        // script, so applying it after that script leaves the type as it was. It fails if any row
        // is NULL or longer than 55 characters.
        commandExecutor.ExecuteNonQuery("DECLARE @var0 sysname;\nSELECT @var0 = [d].[name]\nFROM [sys].[default_constraints] [d]\nINNER JOIN [sys].[columns] [c] ON [d].[parent_column_id] = [c].[column_id] AND [d].[parent_object_id] = [c].[object_id]\nWHERE ([d].[parent_object_id] = OBJECT_ID(N'[Executions].[ServerActionHandlerExecution]') AND [c].[name] = N'Discriminator');\nIF @var0 IS NOT NULL EXEC(N'ALTER TABLE [Executions].[ServerActionHandlerExecution] DROP CONSTRAINT [' + @var0 + '];');\nALTER TABLE [Executions].[ServerActionHandlerExecution] ALTER COLUMN [Discriminator] nvarchar(55) NOT NULL;");
    }
}
