/*
 * Rewrites queued message bodies in SQL Server so that certain message types carry a
 * MachineExecutionId property taken from the execution records they belong to. UpgradeSql runs two
 * passes, one over the immediate queue table and one over the delayed queue table, and each pass
 * issues the same four UPDATE statements, one per message family, each as its own command. Every
 * statement decodes the binary Body to JSON text, follows the message's own id through the
 * executions tables to an owning execution, writes that execution's MachineExecutionId into the
 * JSON and stores the result back as bytes.
 */
using System;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

public class Script0590AddingMachineExecutionId : UpgradeScript
{
    /// <summary>
    /// Nothing in an export set changes; the new property exists only in messages still sitting in
    /// the database queues.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    /// <summary>
    /// The two passes write to different queue tables, and each statement only reads the executions
    /// tables besides its own queue, so neither pass depends on the other having run first. A queue
    /// row that matches no join chain keeps its body untouched.
    /// </summary>
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        MigrateForExecutionsEndpoint(commandExecutor);
        MigrateForExecutionsEndpointDelayed(commandExecutor);
    }

    /// <summary>
    /// All four statements share the CTE that turns Body into JSON text: a body whose text starts
    /// with '{' is used as is, and anything else loses its first three characters, the UTF-8 BOM.
    /// The rewritten body is stored without a BOM, so running a statement again takes the first
    /// branch and only writes the same MachineExecutionId over itself. Example: the BOM bytes
    /// followed by {"DelayExecutionId":"d1"} become
    /// {"DelayExecutionId":"d1","MachineExecutionId":"m1"} after the update.
    /// </summary>
    static void MigrateForExecutionsEndpoint(IDbCommandExecutor commandExecutor)
    {
        // DelayCompletedSideEffect messages carry a DelayExecutionId. The joins walk from the
        // ActionRetryExecution with that delay through the new-action guidance dispatcher, the
        // base dispatcher, the action guidance dispatcher and the transient-error detection
        // executions to the ActionExecution. JSON_MODIFY adds the property when it is absent and
        // replaces it when present. In its default lax mode, a NULL MachineExecutionId removes the
        // property instead. A body without DelayExecutionId gives NULL from JSON_VALUE, so the
        // inner join drops that row.
        commandExecutor.ExecuteNonQuery(@"
WITH ExecutionsEndpointWithJson AS (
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
UPDATE e 
set [Body] = 
  -- Convert modified JSON back into binary again
  CONVERT(VARBINARY(MAX),
  -- Ensure we are using UTF8 encoding by converting to VARCHAR(MAX) (as it's NVARCHAR by default)
    CONVERT(VARCHAR(MAX), 
      -- UTF8 BOM is not needed for NSB to deserialize this JSON. 
      JSON_MODIFY(BodyJson,
      '$.MachineExecutionId', 
      ae.MachineExecutionId))
  )
from ExecutionsEndpointWithJson as e
inner join executions.ActionRetryExecution as are on are.DelayExecutionId = JSON_VALUE(e.BodyJson, '$.DelayExecutionId')
inner join executions.GuidanceForNewActionDispatcherExecution as gnde on are.Id = gnde.ExecutionId
inner join executions.BaseDispatcherExecution as bde on gnde.id = bde.GuidanceForNewActionDispatcherExecutionId
inner join executions.GuidanceForActionDispatcherExecution as gde on bde.Id = gde.ExecutionId
inner join executions.TransientErrorDetectionForActionDispatcherExecution as ted on gde.Id = ted.ExecutionId
inner join executions.ActionExecution as ae on ae.TransientErrorDetectionExecutionId = ted.Id
where headers like '%DelayCompletedSideEffect%'
");

        // Email commands and email sending success or failure events are matched by EmailId to a
        // ServerActionHandlerExecution, then follow the dispatcher, guidance and transient-error
        // executions to the ActionExecution. LIKE '%EmailCommand%' matches any header text
        // containing that substring, not only one exact type name.
        commandExecutor.ExecuteNonQuery(@"
WITH ExecutionsEndpointWithJson AS (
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
UPDATE e 
set [Body] = 
  -- Convert modified JSON back into binary again
  CONVERT(VARBINARY(MAX),
  -- Ensure we are using UTF8 encoding by converting to VARCHAR(MAX) (as it's NVARCHAR by default)
    CONVERT(VARCHAR(MAX), 
      -- UTF8 BOM is not needed for NSB to deserialize this JSON. 
      JSON_MODIFY(BodyJson,
      '$.MachineExecutionId', 
      ae.MachineExecutionId))
  )
from ExecutionsEndpointWithJson as e
inner join executions.ServerActionHandlerExecution as sahe on sahe.EmailId = JSON_VALUE(e.BodyJson, '$.EmailId')
inner join executions.BaseDispatcherExecution as bde on sahe.Id = bde.ServerActionHandlerExecutionId
inner join executions.GuidanceForActionDispatcherExecution as gde on bde.Id = gde.ExecutionId
inner join executions.TransientErrorDetectionForActionDispatcherExecution as ted on gde.Id = ted.ExecutionId
inner join executions.ActionExecution as ae on ae.TransientErrorDetectionExecutionId = ted.Id
where headers like '%EmailSendingSucceededServiceBusEvent%'
   or headers like '%EmailSendingFailedServiceBusEvent%'
   or headers like '%EmailCommand%'
");

        // Health check commands and their success and failure events start from HealthCheckId to
        // find the HealthCheckExecution. They then take the ServerActionHandlerExecution that
        // points at it and continue down the same dispatcher chain as the email case.
        commandExecutor.ExecuteNonQuery(@"
WITH ExecutionsEndpointWithJson AS (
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
UPDATE e 
set [Body] = 
  -- Convert modified JSON back into binary again
  CONVERT(VARBINARY(MAX),
  -- Ensure we are using UTF8 encoding by converting to VARCHAR(MAX) (as it's NVARCHAR by default)
    CONVERT(VARCHAR(MAX), 
      -- UTF8 BOM is not needed for NSB to deserialize this JSON. 
      JSON_MODIFY(BodyJson,
		'$.MachineExecutionId', 
		ae.MachineExecutionId))
  )
from ExecutionsEndpointWithJson as e
inner join executions.HealthCheckExecution as hce on hce.HealthCheckId = JSON_VALUE(e.BodyJson, '$.HealthCheckId')
inner join executions.ServerActionHandlerExecution as sahe on sahe.HealthCheckExecutionId = hce.Id
inner join executions.BaseDispatcherExecution as bde on sahe.Id = bde.ServerActionHandlerExecutionId
inner join executions.GuidanceForActionDispatcherExecution as gde on bde.Id = gde.ExecutionId
inner join executions.TransientErrorDetectionForActionDispatcherExecution as ted on gde.Id = ted.ExecutionId
inner join executions.ActionExecution as ae on ae.TransientErrorDetectionExecutionId = ted.Id
where headers like '%HealthCheckCommand%'
   or headers like '%HealthCheckFailedServiceBusEvent%'
   or headers like '%HealthCheckSucceededServiceBusEvent%'
");

        // These messages hold a ScriptExecutionId, so the value comes straight from that
        // ScriptExecution row with no dispatcher chain to walk.
        commandExecutor.ExecuteNonQuery(@"
WITH ExecutionsEndpointWithJson AS (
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
UPDATE e 
set [Body] = 
  -- Convert modified JSON back into binary again
  CONVERT(VARBINARY(MAX),
  -- Ensure we are using UTF8 encoding by converting to VARCHAR(MAX) (as it's NVARCHAR by default)
    CONVERT(VARCHAR(MAX), 
      -- UTF8 BOM is not needed for NSB to deserialize this JSON. 
      JSON_MODIFY(BodyJson,
		'$.MachineExecutionId', 
		se.MachineExecutionId))
  )
from ExecutionsEndpointWithJson as e
inner join executions.ScriptExecution as se on se.Id = JSON_VALUE(e.BodyJson, '$.ScriptExecutionId')
where headers like '%VerifyStartScriptAtMostOnceWasSuccessfulCommand%'
");

    }

    /// <summary>
    /// Repeats the four statements of MigrateForExecutionsEndpoint against
    /// nsb.[ExecutionsEndpoint.Delayed], so messages waiting for later delivery get the same
    /// property as those already queued. The table name needs brackets because it contains a dot. A
    /// change to a join chain or to the BOM handling has to be made in both methods, or the two
    /// tables end up with different bodies.
    /// </summary>
    static void MigrateForExecutionsEndpointDelayed(IDbCommandExecutor commandExecutor)
    {
        // Same DelayCompletedSideEffect chain as the immediate queue, applied to delayed rows.
        commandExecutor.ExecuteNonQuery(@"
WITH ExecutionsEndpointWithJson AS (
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
  FROM nsb.[ExecutionsEndpoint.Delayed]
)
UPDATE e 
set [Body] = 
  -- Convert modified JSON back into binary again
  CONVERT(VARBINARY(MAX),
  -- Ensure we are using UTF8 encoding by converting to VARCHAR(MAX) (as it's NVARCHAR by default)
    CONVERT(VARCHAR(MAX), 
      -- UTF8 BOM is not needed for NSB to deserialize this JSON. 
      JSON_MODIFY(BodyJson,
      '$.MachineExecutionId', 
      ae.MachineExecutionId))
  )
from ExecutionsEndpointWithJson as e
inner join executions.ActionRetryExecution as are on are.DelayExecutionId = JSON_VALUE(e.BodyJson, '$.DelayExecutionId')
inner join executions.GuidanceForNewActionDispatcherExecution as gnde on are.Id = gnde.ExecutionId
inner join executions.BaseDispatcherExecution as bde on gnde.id = bde.GuidanceForNewActionDispatcherExecutionId
inner join executions.GuidanceForActionDispatcherExecution as gde on bde.Id = gde.ExecutionId
inner join executions.TransientErrorDetectionForActionDispatcherExecution as ted on gde.Id = ted.ExecutionId
inner join executions.ActionExecution as ae on ae.TransientErrorDetectionExecutionId = ted.Id
where headers like '%DelayCompletedSideEffect%'
");

        // Same EmailId chain as the immediate queue, applied to delayed rows.
        commandExecutor.ExecuteNonQuery(@"
WITH ExecutionsEndpointWithJson AS (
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
  FROM nsb.[ExecutionsEndpoint.Delayed]
)
UPDATE e 
set [Body] = 
  -- Convert modified JSON back into binary again
  CONVERT(VARBINARY(MAX),
  -- Ensure we are using UTF8 encoding by converting to VARCHAR(MAX) (as it's NVARCHAR by default)
    CONVERT(VARCHAR(MAX), 
      -- UTF8 BOM is not needed for NSB to deserialize this JSON. 
      JSON_MODIFY(BodyJson,
      '$.MachineExecutionId', 
      ae.MachineExecutionId))
  )
from ExecutionsEndpointWithJson as e
inner join executions.ServerActionHandlerExecution as sahe on sahe.EmailId = JSON_VALUE(e.BodyJson, '$.EmailId')
inner join executions.BaseDispatcherExecution as bde on sahe.Id = bde.ServerActionHandlerExecutionId
inner join executions.GuidanceForActionDispatcherExecution as gde on bde.Id = gde.ExecutionId
inner join executions.TransientErrorDetectionForActionDispatcherExecution as ted on gde.Id = ted.ExecutionId
inner join executions.ActionExecution as ae on ae.TransientErrorDetectionExecutionId = ted.Id
where headers like '%EmailSendingSucceededServiceBusEvent%'
   or headers like '%EmailSendingFailedServiceBusEvent%'
   or headers like '%EmailCommand%'
");

        // Same HealthCheckId chain as the immediate queue, applied to delayed rows.
        commandExecutor.ExecuteNonQuery(@"
WITH ExecutionsEndpointWithJson AS (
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
  FROM nsb.[ExecutionsEndpoint.Delayed]
)
UPDATE e 
set [Body] = 
  -- Convert modified JSON back into binary again
  CONVERT(VARBINARY(MAX),
  -- Ensure we are using UTF8 encoding by converting to VARCHAR(MAX) (as it's NVARCHAR by default)
    CONVERT(VARCHAR(MAX), 
      -- UTF8 BOM is not needed for NSB to deserialize this JSON. 
      JSON_MODIFY(BodyJson,
		'$.MachineExecutionId', 
		ae.MachineExecutionId))
  )
from ExecutionsEndpointWithJson as e
inner join executions.HealthCheckExecution as hce on hce.HealthCheckId = JSON_VALUE(e.BodyJson, '$.HealthCheckId')
inner join executions.ServerActionHandlerExecution as sahe on sahe.HealthCheckExecutionId = hce.Id
inner join executions.BaseDispatcherExecution as bde on sahe.Id = bde.ServerActionHandlerExecutionId
inner join executions.GuidanceForActionDispatcherExecution as gde on bde.Id = gde.ExecutionId
inner join executions.TransientErrorDetectionForActionDispatcherExecution as ted on gde.Id = ted.ExecutionId
inner join executions.ActionExecution as ae on ae.TransientErrorDetectionExecutionId = ted.Id
where headers like '%HealthCheckCommand%'
   or headers like '%HealthCheckFailedServiceBusEvent%'
   or headers like '%HealthCheckSucceededServiceBusEvent%'
");

        // Same direct ScriptExecution lookup as the immediate queue, applied to delayed rows.
        commandExecutor.ExecuteNonQuery(@"
WITH ExecutionsEndpointWithJson AS (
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
  FROM nsb.[ExecutionsEndpoint.Delayed]
)
UPDATE e 
set [Body] = 
  -- Convert modified JSON back into binary again
  CONVERT(VARBINARY(MAX),
  -- Ensure we are using UTF8 encoding by converting to VARCHAR(MAX) (as it's NVARCHAR by default)
    CONVERT(VARCHAR(MAX), 
      -- UTF8 BOM is not needed for NSB to deserialize this JSON. 
      JSON_MODIFY(BodyJson,
		'$.MachineExecutionId', 
		se.MachineExecutionId))
  )
from ExecutionsEndpointWithJson as e
inner join executions.ScriptExecution as se on se.Id = JSON_VALUE(e.BodyJson, '$.ScriptExecutionId')
where headers like '%VerifyStartScriptAtMostOnceWasSuccessfulCommand%'
");

    }
}
