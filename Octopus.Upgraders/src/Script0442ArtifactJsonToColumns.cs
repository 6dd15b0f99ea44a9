/*
 * Moves Source and LogCorrelationId out of Artifact's JSON column into typed columns, gives every
 * row the minimum LastModified value, then makes LastModified NOT NULL and drops JSON. The columns
 * start nullable so they can be added to existing rows, and the UPDATE must read JSON before it is
 * removed.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0442ArtifactJsonToColumns : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - Artifact: Adding new columns to Artifact table'

ALTER TABLE [dbo].[Artifact] ADD
    [Source] NVARCHAR(MAX) NULL,
    [LogCorrelationId] NVARCHAR(MAX) NULL,
    [LastModified] [datetimeoffset](7) NULL -- Set to non-nullable later");

            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - Artifact: Populating Columns'

UPDATE artifact SET
    [Source] = json.[Source],
    [LogCorrelationId] = json.[LogCorrelationId],
    [LastModified] = '0001-01-01 00:00:00'
FROM [dbo].[Artifact] AS artifact
OUTER APPLY OPENJSON(COALESCE(NULLIF(artifact.[JSON], ''), '{}')) WITH (
    [Source] NVARCHAR(MAX) '$.Source',
    [LogCorrelationId] NVARCHAR(MAX) '$.LogCorrelationId'
) AS json");

            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - Artifact: Cleaning up'

ALTER TABLE [dbo].[Artifact] ALTER COLUMN [LastModified] datetimeoffset(7) not null;
ALTER TABLE [dbo].[Artifact] DROP COLUMN [JSON];");
        }
    }
}
