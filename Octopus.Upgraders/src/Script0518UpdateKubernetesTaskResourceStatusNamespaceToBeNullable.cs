/*
 * Lets the Namespace column of dbo.KubernetesTaskResourceStatus hold NULL while keeping its
 * NVARCHAR(63) type. Existing values stay unchanged, rows written later may leave the namespace
 * empty, and export sets are not touched.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0518UpdateKubernetesTaskResourceStatusNamespaceToBeNullable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("""
                                        ALTER TABLE [dbo].[KubernetesTaskResourceStatus]
                                        ALTER COLUMN [Namespace] NVARCHAR(63) NULL
                                        """);
    }
}
