/*
 * Makes nine Machine and Worker columns NOT NULL, backfilling their NULLs first, all in a single
 * batch.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0481FixMachineNullability : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // Each UPDATE must precede its ALTER, since changing a column to NOT NULL fails while
            // any row holds NULL. TenantIds, TenantTags and WorkerPoolIds are filled with '||',
            // and the operating system and shell columns with 'Unknown'. Rows that already have a
            // value are left untouched. Each ALTER keeps the column's type, nvarchar(max) or
            // nvarchar(400), and changes only its nullability.
            commandExecutor.ExecuteNonQuery(@"-- Update null values
UPDATE [dbo].[Machine] SET [TenantIds] = '||' WHERE [TenantIds] IS NULL;
ALTER TABLE [dbo].[Machine] ALTER COLUMN [TenantIds] nvarchar(max) NOT NULL;

UPDATE [dbo].[Machine] SET [TenantTags] = '||' WHERE [TenantTags] IS NULL;
ALTER TABLE [dbo].[Machine] ALTER COLUMN [TenantTags] nvarchar(max) NOT NULL;

UPDATE [dbo].[Worker] SET [WorkerPoolIds] = '||' WHERE [WorkerPoolIds] IS NULL;
ALTER TABLE [dbo].[Worker] ALTER COLUMN [WorkerPoolIds] nvarchar(max) NOT NULL;

UPDATE [dbo].[Machine] SET [OperatingSystem] = 'Unknown' WHERE [OperatingSystem] IS NULL;
ALTER TABLE [dbo].[Machine] ALTER COLUMN [OperatingSystem] nvarchar(400) NOT NULL;

UPDATE [dbo].[Machine] SET [ShellName] = 'Unknown' WHERE [ShellName] IS NULL;
ALTER TABLE [dbo].[Machine] ALTER COLUMN [ShellName] nvarchar(400) NOT NULL;

UPDATE [dbo].[Machine] SET [ShellVersion] = 'Unknown' WHERE [ShellVersion] IS NULL;
ALTER TABLE [dbo].[Machine] ALTER COLUMN [ShellVersion] nvarchar(400) NOT NULL;

UPDATE [dbo].[Worker] SET [OperatingSystem] = 'Unknown' WHERE [OperatingSystem] IS NULL;
ALTER TABLE [dbo].[Worker] ALTER COLUMN [OperatingSystem] nvarchar(400) NOT NULL;

UPDATE [dbo].[Worker] SET [ShellName] = 'Unknown' WHERE [ShellName] IS NULL;
ALTER TABLE [dbo].[Worker] ALTER COLUMN [ShellName] nvarchar(400) NOT NULL;

UPDATE [dbo].[Worker] SET [ShellVersion] = 'Unknown' WHERE [ShellVersion] IS NULL;
ALTER TABLE [dbo].[Worker] ALTER COLUMN [ShellVersion] nvarchar(400) NOT NULL;");
        }
    }
}
