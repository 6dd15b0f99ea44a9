/*
 * Makes Channel.TenantTags and a new Channel.LastModified column NOT NULL in the SQL upgrade. NULL
 * tags become '||', and LastModified is added as nullable, filled from each row's JSON, and then
 * both columns are tightened. The steps must run in this order, because an ALTER to NOT NULL fails
 * while any NULL remains.
 */
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0466AddLastModifiedToChannelAndTenantTagsNotNull : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - Channel: Populating NULL TenantTags default value'

UPDATE [dbo].[Channel] SET [TenantTags] = COALESCE([TenantTags], '||');");
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - Channel: Adding LastModified column to Channel table'

ALTER TABLE [dbo].[Channel] ADD
    [LastModified] DATETIMEOFFSET(7) NULL -- Set to non-nullable later");
            // Empty or NULL JSON is parsed as '{}', and OUTER APPLY keeps such rows; a missing or
            // 1900-01-01 value becomes 0001-01-01, so every row ends non-NULL. Example: JSON ''
            // yields NULL, which becomes 0001-01-01.
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - Channel: Populating LastModified column'

UPDATE channel SET
    [LastModified] = COALESCE(NULLIF(json.[LastModified], '1900-01-01'), '0001-01-01')
FROM [dbo].[Channel] AS channel
OUTER APPLY OPENJSON(COALESCE(NULLIF(channel.[JSON], ''), '{}')) WITH (
    [LastModified] DATETIMEOFFSET(7) '$.LastModified'
) AS json");
            commandExecutor.ExecuteNonQuery(@"PRINT 'Normalization - Channel: Changing columns to NOT NULL'

ALTER TABLE [dbo].[Channel] ALTER COLUMN [LastModified] DATETIMEOFFSET(7) NOT NULL;
ALTER TABLE [dbo].[Channel] ALTER COLUMN [TenantTags] NVARCHAR(MAX) NOT NULL;");
        }
    }
}
