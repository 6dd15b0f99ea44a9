/*
 * Adds LastModified to DeploymentFreeze in three steps: add the column as nullable, fill it from
 * each row's JSON, then make it NOT NULL. Export sets are not changed.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0470AddLastModifiedToDeploymentFreeze : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - DeploymentFreeze: Adding LastModified column to DeploymentFreeze table'

ALTER TABLE [dbo].[DeploymentFreeze] ADD
    [LastModified] DATETIMEOFFSET(7) NULL -- Set to non-nullable later");
            // The COALESCE turns a null or empty JSON value into '{}' so that OPENJSON can parse
            // it, and OUTER APPLY keeps rows that yield no value. A missing LastModified, or a
            // value of 1900-01-01, ends up as 0001-01-01. For example, JSON without a LastModified
            // key gives null, and null becomes 0001-01-01.
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - DeploymentFreeze: Populating new columns'

UPDATE deploymentFreeze SET
    [LastModified] = COALESCE(NULLIF(json.[LastModified], '1900-01-01'), '0001-01-01')
FROM [dbo].[DeploymentFreeze] AS deploymentFreeze
OUTER APPLY OPENJSON(COALESCE(NULLIF(deploymentFreeze.[JSON], ''), '{}')) WITH (
    [LastModified] DATETIMEOFFSET(7) '$.LastModified'
) AS json");
            // This has to run after the population step. Any row still holding null would make the
            // NOT NULL change fail.
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - DeploymentFreeze: Cleaning up'

ALTER TABLE [dbo].[DeploymentFreeze] ALTER COLUMN [LastModified] DATETIMEOFFSET(7) NOT NULL;");
        }
    }
}
