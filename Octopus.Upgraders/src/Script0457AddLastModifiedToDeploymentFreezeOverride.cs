/*
 * Adds a LastModified column to DeploymentFreezeOverride, fills it from the LastModified property
 * of each row's JSON, and then makes it NOT NULL. The column starts out nullable so that existing
 * rows can be added before the values are filled in.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0457AddLastModifiedToDeploymentFreezeOverride : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - DeploymentFreezeOverride: Adding LastModified column to DeploymentFreezeOverride table'

ALTER TABLE [dbo].[DeploymentFreezeOverride] ADD
    [LastModified] DATETIMEOFFSET(7) NULL -- Set to non-nullable later");

        // NULL or empty JSON is treated as '{}', and OUTER APPLY keeps every row. A missing
        // property, or a value of 1900-01-01, becomes 0001-01-01. So a row with JSON '{}' gets
        // 0001-01-01.
        commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - DeploymentFreezeOverride: Populating new columns'

UPDATE deploymentFreezeOverride SET
    [LastModified] = COALESCE(NULLIF(json.[LastModified], '1900-01-01'), '0001-01-01')
FROM [dbo].[DeploymentFreezeOverride] AS deploymentFreezeOverride
OUTER APPLY OPENJSON(COALESCE(NULLIF(deploymentFreezeOverride.[JSON], ''), '{}')) WITH (
    [LastModified] DATETIMEOFFSET(7) '$.LastModified'
) AS json"
        );

        // Succeeds only because the update above left no NULL in LastModified.
        commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - DeploymentFreezeOverride: Cleaning up'

ALTER TABLE [dbo].[DeploymentFreezeOverride] ALTER COLUMN [LastModified] DATETIMEOFFSET(7) NOT NULL;"
        );
    }
}
