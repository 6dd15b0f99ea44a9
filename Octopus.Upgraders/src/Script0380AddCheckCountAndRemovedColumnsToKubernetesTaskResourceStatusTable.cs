/*
 * Adds CheckCount and Removed columns to KubernetesTaskResourceStatus in a single ALTER TABLE, and
 * leaves the export set unchanged.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0380AddCheckCountAndRemovedColumnsToKubernetesTaskResourceStatusTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Both columns are NOT NULL with named defaults, so rows already in the table get 0.
        // Without the defaults, the ALTER would fail on a non-empty table.
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [dbo].[KubernetesTaskResourceStatus]
    ADD [CheckCount] INT NOT NULL CONSTRAINT [DF_KubernetesTaskResourceStatus_CheckCount] DEFAULT 0, 
        [Removed]    BIT NOT NULL CONSTRAINT [DF_KubernetesTaskResourceStatus_Removed]    DEFAULT 0;
");
    }
}
