/*
 * Rewrites stored message bodies in two SQL Server queue tables so that each matched message's
 * JSON carries a StepExecutionId copied from a related execution record. UpgradeSql runs one
 * method per table, first the main endpoint table and then its delayed counterpart. Each method
 * issues the same five UPDATE statements, one per message family, and each family is picked out by
 * a substring of the row's headers. Every statement reads the binary body as text, removes a
 * leading three-character byte order mark unless the body already starts with a brace, sets the
 * property with JSON_MODIFY and writes the text back as bytes. The export set is left unchanged.
 */
using System;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

/// <summary>
/// An UpgradeScript that overrides both hooks, but only the SQL hook does any work. Its statements
/// take no parameters, so the result depends only on the queue and execution rows present when it
/// runs.
/// </summary>
public class Script0589AddingStepExecutionId : UpgradeScript
{
    /// <summary>
    /// Left empty, so exported data passes through this upgrade unchanged and only database rows
    /// are rewritten.
    /// </summary>
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    /// <summary>
    /// Runs both table migrations and never writes to the log. Each statement can be run again: a
    /// body that was already stripped begins with a brace and is kept whole, and JSON_MODIFY
    /// replaces an existing StepExecutionId instead of adding a second one, so a rerun writes
    /// whatever value the joins give at that time.
    /// </summary>
    public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
    {
        // The main table is handled first and the delayed table second. The two methods differ
        // only in the table they read and write, so a change to one statement's joins or header
        // filters needs the matching change in the other method.
        MigrateForExecutionsEndpoint(commandExecutor);
        // Rows in the delayed table hold bodies in the same format, so the same rewrite applies to
        // them. Without this call, those rows would keep bodies without StepExecutionId.
        MigrateForExecutionsEndpointDelayed(commandExecutor);
    }

    /// <summary>
    /// Runs five statements against nsb.ExecutionsEndpoint. Each one joins an identifier property
    /// from the message body to an execution table and copies that row's StepExecutionId into the
    /// body. A row is left alone when its headers match none of the patterns or when its identifier
    /// finds no joined row; a body without the id property gives NULL from JSON_VALUE, and NULL
    /// matches nothing in an inner join.
    /// </summary>
    private static void MigrateForExecutionsEndpoint(IDbCommandExecutor commandExecutor)
    {
        // Handles delay completions by looking up the body's DelayExecutionId in
        // executions.BaseDelayExecution. The CASE decides per row whether to strip: a body made of
        // a byte order mark followed by the JSON reads as three mark characters and then the
        // brace, so it fails the '{%' test, and STUFF(text, 1, 3, '') deletes positions 1 to 3 so
        // the text starts at the brace. The update goes through the CTE to the single base table
        // it reads.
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
      '$.StepExecutionId', 
      bde.StepExecutionId))
  )
from ExecutionsEndpointWithJson as e
inner join executions.BaseDelayExecution as bde on bde.Id = JSON_VALUE(e.BodyJson, '$.DelayExecutionId')
where headers like '%DelayCompletedSideEffect%'
");
        // Handles deployment target cleanup events with either outcome, looking up the body's
        // RetentionPolicyExecutionId in executions.RetentionPolicyExecution. The body must be cast
        // to VARCHAR before VARBINARY because JSON_MODIFY returns NVARCHAR. A direct conversion
        // would store two bytes per character, so '{' would become 0x7B 0x00 instead of 0x7B, and
        // the body would no longer be the single-byte text that the CASE test expects on a later
        // run.
        commandExecutor.ExecuteNonQuery("""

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
                                              '$.StepExecutionId', 
                                              rpe.StepExecutionId))
                                          )
                                        from ExecutionsEndpointWithJson as e
                                        inner join executions.RetentionPolicyExecution as rpe on rpe.Id = JSON_VALUE(e.BodyJson, '$.RetentionPolicyExecutionId')
                                        where headers like '%DeploymentTargetCleanedServiceBusEvent%'
                                           or headers like '%DeploymentTargetCleaningFailedServiceBusEvent%'
                                        
                                        """);
        // Email messages carry no execution id of their own, so StepExecutionId comes from
        // MachineExecution, reached through six joins. The chain goes from EmailId to
        // ServerActionHandlerExecution, then through the dispatcher, guidance, transient error
        // detection and action executions, and ends at the machine execution the action points to.
        // If any link has no row, the message drops out of the update and its body stays as it
        // was, byte order mark included. The '%EmailCommand%' pattern matches any header text that
        // contains that substring.
        commandExecutor.ExecuteNonQuery("""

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
                                              '$.StepExecutionId', 
                                              me.StepExecutionId))
                                          )
                                        from ExecutionsEndpointWithJson as e
                                        inner join executions.ServerActionHandlerExecution as sahe on sahe.EmailId = JSON_VALUE(e.BodyJson, '$.EmailId')
                                        inner join executions.BaseDispatcherExecution as bde on sahe.Id = bde.ServerActionHandlerExecutionId
                                        inner join executions.GuidanceForActionDispatcherExecution as gde on bde.Id = gde.ExecutionId
                                        inner join executions.TransientErrorDetectionForActionDispatcherExecution as ted on gde.Id = ted.ExecutionId
                                        inner join executions.ActionExecution as ae on ae.TransientErrorDetectionExecutionId = ted.Id
                                        inner join executions.MachineExecution as me on me.Id = ae.MachineExecutionId
                                        where headers like '%EmailSendingSucceededServiceBusEvent%'
                                           or headers like '%EmailSendingFailedServiceBusEvent%'
                                           or headers like '%EmailCommand%'
                                        
                                        """);
        // Health check messages follow the same chain as email messages from
        // ServerActionHandlerExecution onward, but they enter it through HealthCheckExecution. The
        // body's HealthCheckId is matched against that table's HealthCheckId column, not its Id,
        // and ServerActionHandlerExecution is then joined on HealthCheckExecutionId. If the
        // StepExecutionId found on MachineExecution is NULL, JSON_MODIFY in its default lax mode
        // deletes the property instead of writing null.
        commandExecutor.ExecuteNonQuery("""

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
                                        		'$.StepExecutionId', 
                                        		me.StepExecutionId))
                                          )
                                        from ExecutionsEndpointWithJson as e
                                        inner join executions.HealthCheckExecution as hce on hce.HealthCheckId = JSON_VALUE(e.BodyJson, '$.HealthCheckId')
                                        inner join executions.ServerActionHandlerExecution as sahe on sahe.HealthCheckExecutionId = hce.Id
                                        inner join executions.BaseDispatcherExecution as bde on sahe.Id = bde.ServerActionHandlerExecutionId
                                        inner join executions.GuidanceForActionDispatcherExecution as gde on bde.Id = gde.ExecutionId
                                        inner join executions.TransientErrorDetectionForActionDispatcherExecution as ted on gde.Id = ted.ExecutionId
                                        inner join executions.ActionExecution as ae on ae.TransientErrorDetectionExecutionId = ted.Id
                                        inner join executions.MachineExecution as me on me.Id = ae.MachineExecutionId
                                        where headers like '%HealthCheckCommand%'
                                           or headers like '%HealthCheckFailedServiceBusEvent%'
                                           or headers like '%HealthCheckSucceededServiceBusEvent%'
                                        
                                        """);
        // Touches only VerifyStartScriptAtMostOnceWasSuccessfulCommand messages. Their
        // ScriptExecutionId is matched against executions.ScriptExecution.Id, and that row's
        // StepExecutionId is written into the body with the same byte order mark handling and
        // single-byte re-encoding as the statements above.
        commandExecutor.ExecuteNonQuery("""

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
                                        		'$.StepExecutionId', 
                                        		se.StepExecutionId))
                                          )
                                        from ExecutionsEndpointWithJson as e
                                        inner join executions.ScriptExecution as se on se.Id = JSON_VALUE(e.BodyJson, '$.ScriptExecutionId')
                                        where headers like '%VerifyStartScriptAtMostOnceWasSuccessfulCommand%'
                                        
                                        """);
    }

    /// <summary>
    /// Applies the same five rewrites, in the same order, to nsb.[ExecutionsEndpoint.Delayed]. The
    /// square brackets are needed because the table name contains a dot; without them SQL Server
    /// would split the name into separate name parts and look for a different object.
    /// </summary>
    private static void MigrateForExecutionsEndpointDelayed(IDbCommandExecutor commandExecutor)
    {
        // Handles delay completions in the delayed table, looked up by DelayExecutionId exactly as
        // in the main table's first statement. The byte order mark test, the JSON_MODIFY call and
        // the VARCHAR-then-VARBINARY re-encoding are identical, so a body rewritten here also
        // starts with a brace afterwards.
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
      '$.StepExecutionId', 
      bde.StepExecutionId))
  )
from ExecutionsEndpointWithJson as e
inner join executions.BaseDelayExecution as bde on bde.Id = JSON_VALUE(e.BodyJson, '$.DelayExecutionId')
where headers like '%DelayCompletedSideEffect%'
");
        // Handles retention policy cleanup events in the delayed table, joined on
        // RetentionPolicyExecutionId. In this and the other raw string literals, C# removes from
        // each line the whitespace that comes before the closing quotes, so only the relative
        // indentation reaches the server; the SQL would run the same with or without it.
        commandExecutor.ExecuteNonQuery("""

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
                                              '$.StepExecutionId', 
                                              rpe.StepExecutionId))
                                          )
                                        from ExecutionsEndpointWithJson as e
                                        inner join executions.RetentionPolicyExecution as rpe on rpe.Id = JSON_VALUE(e.BodyJson, '$.RetentionPolicyExecutionId')
                                        where headers like '%DeploymentTargetCleanedServiceBusEvent%'
                                           or headers like '%DeploymentTargetCleaningFailedServiceBusEvent%'
                                        
                                        """);
        // Handles email messages in the delayed table, resolved through the same six-join chain to
        // MachineExecution. A row whose chain breaks at any link is skipped, so a delayed email
        // message can stay without StepExecutionId while the others are updated.
        commandExecutor.ExecuteNonQuery("""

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
                                              '$.StepExecutionId', 
                                              me.StepExecutionId))
                                          )
                                        from ExecutionsEndpointWithJson as e
                                        inner join executions.ServerActionHandlerExecution as sahe on sahe.EmailId = JSON_VALUE(e.BodyJson, '$.EmailId')
                                        inner join executions.BaseDispatcherExecution as bde on sahe.Id = bde.ServerActionHandlerExecutionId
                                        inner join executions.GuidanceForActionDispatcherExecution as gde on bde.Id = gde.ExecutionId
                                        inner join executions.TransientErrorDetectionForActionDispatcherExecution as ted on gde.Id = ted.ExecutionId
                                        inner join executions.ActionExecution as ae on ae.TransientErrorDetectionExecutionId = ted.Id
                                        inner join executions.MachineExecution as me on me.Id = ae.MachineExecutionId
                                        where headers like '%EmailSendingSucceededServiceBusEvent%'
                                           or headers like '%EmailSendingFailedServiceBusEvent%'
                                           or headers like '%EmailCommand%'
                                        
                                        """);
        // Handles health check messages in the delayed table, entering the chain through
        // HealthCheckExecution.HealthCheckId as in the main table. The three header patterns cover
        // the health check command and both outcome events.
        commandExecutor.ExecuteNonQuery("""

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
                                        		'$.StepExecutionId', 
                                        		me.StepExecutionId))
                                          )
                                        from ExecutionsEndpointWithJson as e
                                        inner join executions.HealthCheckExecution as hce on hce.HealthCheckId = JSON_VALUE(e.BodyJson, '$.HealthCheckId')
                                        inner join executions.ServerActionHandlerExecution as sahe on sahe.HealthCheckExecutionId = hce.Id
                                        inner join executions.BaseDispatcherExecution as bde on sahe.Id = bde.ServerActionHandlerExecutionId
                                        inner join executions.GuidanceForActionDispatcherExecution as gde on bde.Id = gde.ExecutionId
                                        inner join executions.TransientErrorDetectionForActionDispatcherExecution as ted on gde.Id = ted.ExecutionId
                                        inner join executions.ActionExecution as ae on ae.TransientErrorDetectionExecutionId = ted.Id
                                        inner join executions.MachineExecution as me on me.Id = ae.MachineExecutionId
                                        where headers like '%HealthCheckCommand%'
                                           or headers like '%HealthCheckFailedServiceBusEvent%'
                                           or headers like '%HealthCheckSucceededServiceBusEvent%'
                                        
                                        """);
        // The last rewrite handles script verification commands in the delayed table, keyed on
        // ScriptExecutionId. When it finishes, every delayed row that this script matched and
        // joined has lost its byte order mark and carries StepExecutionId, while unmatched rows
        // keep their original bytes.
        commandExecutor.ExecuteNonQuery("""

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
                                        		'$.StepExecutionId', 
                                        		se.StepExecutionId))
                                          )
                                        from ExecutionsEndpointWithJson as e
                                        inner join executions.ScriptExecution as se on se.Id = JSON_VALUE(e.BodyJson, '$.ScriptExecutionId')
                                        where headers like '%VerifyStartScriptAtMostOnceWasSuccessfulCommand%'
                                        
                                        """);
    }
}
