/*
 * Adds an empty Interruptions array to the JSON body of each StartExecutionCommand message queued
 * in nsb.ExecutionsEndpoint. The binary body is read as text, and its first three characters are
 * stripped unless it already starts with '{'. JSON_MODIFY then sets $.Interruptions to [], and the
 * result is written back as VARCHAR bytes.
 */
using System;
using System.Linq;
using DbUp.Engine;
using Newtonsoft.Json;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0611AddingInterruptionsToStartExecutionCommand : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
        
    }
    
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // Because the CTE exposes both Body and the derived BodyJson, the UPDATE through it writes
        // Body from the edited text. JSON_QUERY('[]') makes the value an array rather than the
        // string '[]'. Rows are chosen by a text match on headers, and any existing Interruptions
        // value is replaced.
        commandExecutor.ExecuteNonQuery(@"WITH ExecutionsEndpointWithJson AS (
    select 
    *,    
    CASE 
	-- Remove the UTF8 BOM (as it prevents JSON manipulation), but only if we haven't already removed it from a previous migration
		WHEN CONVERT(VARCHAR(MAX), [Body]) like '{%' 
		THEN CONVERT(VARCHAR(MAX), [Body]) 
		ELSE STUFF(
			-- The binary data comes from JSON serialized into a MemoryStream. So the data is just text that can be read if we cast it to a VARCHAR(MAX)
			  CONVERT(VARCHAR(MAX), [Body]), 
			1,3,'') 
		END as BodyJson
  FROM nsb.ExecutionsEndpoint
)
UPDATE ExecutionsEndpointWithJson 
set [Body] = 
  -- Convert modified JSON back into binary again
  CONVERT(VARBINARY(MAX),
  -- Ensure we are using UTF8 encoding by converting to VARCHAR(MAX) (as it's NVARCHAR by default)
    CONVERT(VARCHAR(MAX), 
      -- UTF8 BOM is not needed for NSB to deserialize this JSON. 
      JSON_MODIFY(BodyJson,
      '$.Interruptions', 
	  JSON_QUERY('[]')))
  )
where headers like '%StartExecutionCommand%'");
    }
}
