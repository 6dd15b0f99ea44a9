/*
 * Sets GetAllRunbooksByProjectV1EndpointLegacyMode to false in the JSON of the 'deprecations'
 * Configuration row; export sets are untouched.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using DbUp.Engine.Output;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0422SoftDeprecateGetAllRunbooksByProjectRequest : UpgradeScript
{
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // CAST(0 as bit) makes JSON_MODIFY write JSON false rather than 0, and lax mode adds the
        // key when missing.
        commandExecutor.ExecuteNonQuery(@"
                UPDATE Configuration
                SET Json = JSON_MODIFY(Json, '$.GetAllRunbooksByProjectV1EndpointLegacyMode', CAST(0 as bit))
                WHERE Id = 'deprecations'
                ");
    }

    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }
}
