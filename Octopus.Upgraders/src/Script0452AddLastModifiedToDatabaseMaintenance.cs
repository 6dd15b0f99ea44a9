/*
 * Adds a LastModified column to DatabaseMaintenance in three batches: add it nullable, fill it
 * from the JSON column, then make it NOT NULL.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0452AddLastModifiedToDatabaseMaintenance : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        commandExecutor.ExecuteNonQuery("""
                                        PRINT 'Normalization - DatabaseMaintenance: Adding LastModified column to DatabaseMaintenance table'

                                        ALTER TABLE [dbo].[DatabaseMaintenance] ADD
                                            [LastModified] DATETIMEOFFSET(7) NULL -- Set to non-nullable later
                                        """);

        // Empty or NULL JSON is replaced with '{}' so OPENJSON always gets an object, and OUTER
        // APPLY keeps every row. A LastModified that is missing or equals the NULLIF literal
        // becomes NULL and then takes the COALESCE fallback, so each row has a value before the
        // NOT NULL change. Any other value is parsed from the JSON into DATETIMEOFFSET(7).
        commandExecutor.ExecuteNonQuery("""
                                        PRINT 'Normalization - DatabaseMaintenance: Populating new columns'

                                        UPDATE databaseMaintenance SET
                                            [LastModified] = COALESCE(NULLIF(json.[LastModified], '1900-01-01'), '0001-01-01')
                                        FROM [dbo].[DatabaseMaintenance] AS databaseMaintenance
                                        OUTER APPLY OPENJSON(COALESCE(NULLIF(databaseMaintenance.[JSON], ''), '{}')) WITH (
                                            [LastModified] DATETIMEOFFSET(7) '$.LastModified'
                                        ) AS json
                                        """);

        // Note: It's not possible to use the non-nullable modifier in ADD above, if there are rows in the table
        commandExecutor.ExecuteNonQuery("""
                                        PRINT 'Normalization - DatabaseMaintenance: Cleaning up'

                                        ALTER TABLE [dbo].[DatabaseMaintenance] ALTER COLUMN [LastModified] DATETIMEOFFSET(7) NOT NULL;
                                        """);
    }
}
