/*
 * Moves TenantVariable's LastModified out of the JSON column into a typed NOT NULL column, and
 * adds a rowversion DataVersion indexed together with SpaceId.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0540TenantVariableEntity : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // SQL Server sets ROWVERSION on insert and update, so existing rows get values without
            // a backfill.
            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[TenantVariable] ADD [DataVersion] ROWVERSION NOT NULL");
            commandExecutor.ExecuteNonQuery(@"CREATE NONCLUSTERED INDEX IX_TenantVariable_SpaceDataVersion ON [dbo].[TenantVariable] ([SpaceId], [DataVersion])");

            commandExecutor.ExecuteNonQuery(@"ALTER TABLE [dbo].[TenantVariable] ADD [LastModified] DATETIMEOFFSET(7) NULL -- Set to non-nullable later");
            // A NULL or empty JSON is read as '{}', so OPENJSON has an object to parse; a missing
            // or 1900-01-01 date becomes 0001-01-01, e.g. JSON '' gives NULL and then
            // '0001-01-01'.
            commandExecutor.ExecuteNonQuery(@"UPDATE [dbo].[TenantVariable] SET
                    [LastModified] = COALESCE(NULLIF(json.[LastModified], '1900-01-01'), '0001-01-01')
                FROM [dbo].[TenantVariable]
                OUTER APPLY OPENJSON(COALESCE(NULLIF([dbo].[TenantVariable].[JSON], ''), '{}')) WITH (
                    [LastModified] DATETIMEOFFSET(7) '$.LastModified'
                ) AS json");
            commandExecutor.ExecuteNonQuery("ALTER TABLE [dbo].[TenantVariable] ALTER COLUMN [LastModified] datetimeoffset(7) NOT NULL;");
            // Runs only after the typed column is filled; JSON_MODIFY with NULL removes the
            // LastModified property from each document.
            commandExecutor.ExecuteNonQuery("UPDATE [dbo].[TenantVariable] SET [JSON] = JSON_MODIFY([JSON], '$.LastModified', NULL)");
        }
    }
}
