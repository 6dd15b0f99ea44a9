/*
 * Replaces SampleProject's JSON column with a real Name column. The column is added as nullable,
 * filled from the JSON, made NOT NULL and then the JSON is dropped, and UpgradeSql runs these four
 * steps in that order.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0445NormalizeSampleProject : UpgradeScript
    {
        const string UpdateSchema = @"PRINT 'Normalization - SampleProject: Updating schema'

ALTER TABLE [dbo].[SampleProject] ADD [Name] NVARCHAR(MAX) NULL";

        /// <summary>
        /// An empty or NULL JSON value is swapped for an empty object so that OPENJSON can parse
        /// it. A missing Name becomes an empty string, which leaves no NULL to block the later NOT
        /// NULL change.
        /// </summary>
        const string MigrateData = @"PRINT 'Normalization - SampleProject: Migrating data to new schema'

UPDATE      sp
SET         [Name] = COALESCE(json.[Name], '')
FROM        [dbo].[SampleProject] AS sp
OUTER APPLY OPENJSON(COALESCE(NULLIF(sp.[JSON], ''), '{}')) WITH (
    [Name] NVARCHAR(MAX) '$.Name'
) AS json";

        const string RemoveNullableColumns = @"PRINT 'Normalization - SampleProject: Removing nullability from columns'

ALTER TABLE [dbo].[SampleProject] ALTER COLUMN [Name] NVARCHAR(MAX) NOT NULL";

        const string DropJsonColumn = @"PRINT 'Normalization - SampleProject: Dropping JSON column'

ALTER TABLE [dbo].[SampleProject] DROP COLUMN [JSON]";

        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The order matters: the column must exist before it is filled, and it must be filled
            // before it can become NOT NULL.
            commandExecutor.ExecuteNonQuery(UpdateSchema);
            commandExecutor.ExecuteNonQuery(MigrateData);
            commandExecutor.ExecuteNonQuery(RemoveNullableColumns);
            commandExecutor.ExecuteNonQuery(DropJsonColumn);
        }
    }
}
