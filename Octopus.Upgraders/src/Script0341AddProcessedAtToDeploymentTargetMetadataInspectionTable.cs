/*
 * Adds a ProcessedAt timestamp column to DeploymentTargetMetadataInspection.
 */
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Octopus.Versioning;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0341AddProcessedAtToDeploymentTargetMetadataInspectionTable : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context) { }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The column is nullable, so existing rows take NULL and no default constraint is needed.
        commandExecutor.ExecuteNonQuery(@"
ALTER TABLE [dbo].[DeploymentTargetMetadataInspection] 
ADD [ProcessedAt] [datetimeoffset](7) NULL
");
    }
}
