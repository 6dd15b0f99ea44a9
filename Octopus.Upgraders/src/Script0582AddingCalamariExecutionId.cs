/*
 * Rewrites queued endpoint messages of the listed failure and verification types so their JSON
 * bodies carry the CalamariExecutionId of the script execution they name. This is done in a single
 * UPDATE through a CTE.
 */
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0582AddingCalamariExecutionId : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
        }

        /// <summary>
        /// The CTE decodes Body as text and removes its first three characters, so it assumes every
        /// matching body starts with a UTF-8 byte order mark; without one, the first three JSON
        /// characters would be lost. Bodies are joined to executions.ScriptExecution by their
        /// ScriptExecutionId, so messages with no matching execution stay unchanged. If
        /// CalamariExecutionId is NULL, JSON_MODIFY in its default lax mode removes the property
        /// instead of writing null. Bodies are written back without the mark.
        /// </summary>
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
        {
            // Update NSB endpoint messages to include the CalamariExecutionId
            commandExecutor.ExecuteNonQuery(
                @"
WITH ExecutionsEndpointWithJson AS (
    select 
    *,
    -- Remove the UTF8 BOM (as it prevents JSON manipulation)
    STUFF(
    -- The binary data comes from JSON serialized into a MemoryStream. So the data is just text that can be read if we cast it to a VARCHAR(MAX)
      CONVERT(VARCHAR(MAX), [Body]), 
    1,3,'') as BodyJson
  FROM 
  nsb.ExecutionsEndpoint
)
UPDATE e 
set [Body] = 
  -- Convert modified JSON back into binary again
  CONVERT(VARBINARY(MAX),
  -- Ensure we are using UTF8 encoding by converting to VARCHAR(MAX) (as it's NVARCHAR by default)
    CONVERT(VARCHAR(MAX), 
      -- UTF8 BOM is not needed for NSB to deserialize this JSON. 
    -- Add the CalamariExecutionId into the JSON
      JSON_MODIFY(BodyJson,
      '$.CalamariExecutionId', 
      se.CalamariExecutionId))
  )
from ExecutionsEndpointWithJson as e
inner join executions.ScriptExecution as se on se.Id = JSON_VALUE(e.BodyJson, '$.ScriptExecutionId')
where headers like '%ScriptCancellationFailedServiceBusEvent%'
or headers like '%ScriptCompletionFailedServiceBusEvent%'
or headers like '%ScriptStartingFailedServiceBusEvent%'
or headers like '%ScriptStatusCheckFailedServiceBusEvent%'
or headers like '%VerifyStartScriptAtMostOnceWasSuccessfulCommand%'
or headers like '%ArtifactsCollectionFailedServiceBusEvent%'
");
        }
    }
}
