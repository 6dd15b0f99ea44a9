/*
 * Changes the primary key column of the StepPackage table to NVARCHAR(449) and rebuilds its
 * clustered primary key on that column. Export sets are left untouched; only the SQL schema
 * changes.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0384ShortenStepPackageIdColumn : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }
        
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The primary key is dropped first because SQL Server will not alter a column that an
            // index key uses; it is then re-created on the new column. At two bytes per character,
            // 449 characters take up to 898 bytes.
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [dbo].[StepPackage] DROP CONSTRAINT IF EXISTS [PK_StepPackage_Id]
ALTER TABLE [dbo].[StepPackage] ALTER COLUMN [Id] NVARCHAR(449) NOT NULL
ALTER TABLE [dbo].[StepPackage] ADD CONSTRAINT [PK_StepPackage_Id] PRIMARY KEY CLUSTERED ([Id] ASC) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
");
        }
    }
}
