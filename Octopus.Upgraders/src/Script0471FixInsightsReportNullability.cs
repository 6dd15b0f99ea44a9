/*
 * Makes five id-list columns on InsightsReport NOT NULL, first replacing any nulls with the
 * literal '||'; export sets are not changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0471FixInsightsReportNullability : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // For each column, the UPDATE must come before its ALTER. The ALTER fails if even one
            // null remains, so running them in the other order would stop the batch.
            commandExecutor.ExecuteNonQuery("UPDATE [dbo].[InsightsReport] SET [ProjectIds] = '||' WHERE [ProjectIds] IS NULL;\nALTER TABLE [dbo].[InsightsReport] ALTER COLUMN [ProjectIds] nvarchar(max) NOT NULL;\n\nUPDATE [dbo].[InsightsReport] SET [TenantTagIds] = '||' WHERE [TenantTagIds] IS NULL;\nALTER TABLE [dbo].[InsightsReport] ALTER COLUMN [TenantTagIds] nvarchar(max) NOT NULL;\n\nUPDATE [dbo].[InsightsReport] SET [TenantIds] = '||' WHERE [TenantIds] IS NULL;\nALTER TABLE [dbo].[InsightsReport] ALTER COLUMN [TenantIds] nvarchar(max) NOT NULL;\n\nUPDATE [dbo].[InsightsReport] SET [ProjectGroupIds] = '||' WHERE [ProjectGroupIds] IS NULL;\nALTER TABLE [dbo].[InsightsReport] ALTER COLUMN [ProjectGroupIds] nvarchar(max) NOT NULL;\n\nUPDATE [dbo].[InsightsReport] SET [ChannelIds] = '||' WHERE [ChannelIds] IS NULL;\nALTER TABLE [dbo].[InsightsReport] ALTER COLUMN [ChannelIds] nvarchar(max) NOT NULL;");
        }
    }
}
