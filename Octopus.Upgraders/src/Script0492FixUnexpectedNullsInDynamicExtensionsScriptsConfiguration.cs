/*
 * Repairs the 'dynamic-extensions-scripts' Configuration row so that Settings holds arrays for
 * Features, Scripts, ConnectDomains, ImageDomains and ScriptDomains. The row is written back only
 * when the JSON changed.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0492FixUnexpectedNullsInDynamicExtensionsScriptsConfiguration : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        // OUTER APPLY OPENJSON yields one row per property of $.Settings, and the SELECT assigns
        // the variables once per row. Each IIF takes the type when the key matches and otherwise
        // keeps the earlier value, so each variable ends up holding its property's type, or NULL
        // if the property is absent. For example, Settings with Features null and Scripts [] gives
        // 0 and 4, so Features and the three missing keys become []. JSON_QUERY makes JSON_MODIFY
        // insert a real array rather than the string "[]". If the row is missing, @json stays
        // NULL, the != test is not true, and nothing is updated.
        commandExecutor.ExecuteNonQuery(@"DECLARE
    @originalJson nvarchar(max),
    @json nvarchar(max),
    @featuresType int,
    @scriptsType int,
    @connectDomainsType int,
    @imageDomainsType int,
    @scriptDomainsType int;

SELECT
    @originalJson = [JSON],
    @json = [JSON],
    @featuresType = IIF([key] = N'Features', [type], @featuresType),
    @scriptsType = IIF([key] = N'Scripts', [type], @scriptsType),
    @connectDomainsType = IIF([key] = N'ConnectDomains', [type], @connectDomainsType),
    @imageDomainsType = IIF([key] = N'ImageDomains', [type], @imageDomainsType),
    @scriptDomainsType = IIF([key] = N'ScriptDomains', [type], @scriptDomainsType)
FROM [dbo].[Configuration]
    OUTER APPLY OPENJSON([JSON], '$.Settings')
WHERE [Id] = 'dynamic-extensions-scripts';

-- If any of the expected properties of the ""Settings"" object don't exist or are null, set them to an empty array
-- type 0 = null (https://learn.microsoft.com/en-us/sql/t-sql/functions/openjson-transact-sql)
IF @featuresType IS NULL OR @featuresType = 0
    SET @json = JSON_MODIFY(@json, '$.Settings.Features', JSON_QUERY('[]'))

IF @scriptsType IS NULL OR @scriptsType = 0
    SET @json = JSON_MODIFY(@json, '$.Settings.Scripts', JSON_QUERY('[]'))

IF @connectDomainsType IS NULL OR @connectDomainsType = 0
    SET @json = JSON_MODIFY(@json, '$.Settings.ConnectDomains', JSON_QUERY('[]'))

IF @imageDomainsType IS NULL OR @imageDomainsType = 0
    SET @json = JSON_MODIFY(@json, '$.Settings.ImageDomains', JSON_QUERY('[]'))

IF @scriptDomainsType IS NULL OR @scriptDomainsType = 0
    SET @json = JSON_MODIFY(@json, '$.Settings.ScriptDomains', JSON_QUERY('[]'))

IF @json != @originalJson
    UPDATE [dbo].[Configuration]
    SET [JSON] = @json
    WHERE [Id] = 'dynamic-extensions-scripts'");
    }
}
