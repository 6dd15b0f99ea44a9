/*
 * Adds Type and Scopes to TagSet as non-null columns with named defaults, so one statement
 * backfills every existing tag set as 'MultiSelect' with scopes '|Tenant|'. Export sets are
 * unchanged.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0602AddTypeAndScopeToTagSetTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"
                ALTER TABLE [dbo].[TagSet] ADD
                    [Type] [nvarchar](50) NOT NULL CONSTRAINT [DF_TagSet_Type] DEFAULT N'MultiSelect',
                    [Scopes] [nvarchar](200) NOT NULL CONSTRAINT [DF_TagSet_Scopes] DEFAULT N'|Tenant|'
            ");
    }
}
