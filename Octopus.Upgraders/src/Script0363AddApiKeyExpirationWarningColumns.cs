using System;
using System.Diagnostics;
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// Adds ApiKey.ExpirationWarning, fills it in from the event history, and then adds a
    /// DataVersion rowversion.
    /// </summary>
    class Script0363AddApiKeyExpirationWarningColumns : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // Do nothing;
        }

        // Slow for large historical data sets so we need to time the behavious so we can improve it in the future.
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            //We maintain the history of events and we look through it here to figure out if an ApiKey has expired previously in the past.
            //We do this so we can raise a new ApiKey expiry event and have the triggers in the system function correctly.
            //If this becomes too expensive we can record this historical event at the time at expiry going forward and instead of looking for the latest event that caused the ApiKey to expire, we can look for
            //the specific "ApiKeyExpiry" event.
            var stopwatch = Stopwatch.StartNew();
            // The temporary default fills existing rows with 'None' and is then dropped, so new
            // inserts must set the value themselves.
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE dbo.[ApiKey] ADD [ExpirationWarning] NVARCHAR(16) CONSTRAINT [DF__ApiKey_ExpirationWarning_Default] DEFAULT ('None') NOT NULL
ALTER TABLE dbo.[ApiKey] DROP CONSTRAINT [DF__ApiKey_ExpirationWarning_Default]
");
            // Keys that expired before the earliest event are marked 'Expired'. If there are no
            // events, the NULL bound matches no rows.
            commandExecutor.ExecuteNonQuery(@"
declare @earliestEventDate datetimeoffset = (select min(Occurred) from event);
update dbo.[ApiKey] set [ExpirationWarning] = 'Expired' where Expires <= @earliestEventDate
");

            // These updates go in order of severity, so the last matching category wins. A key
            // with both warning events and an expired event ends as 'Expired'.
            commandExecutor.ExecuteNonQuery(@"
update dbo.[ApiKey] set [ExpirationWarning] = 'FirstWarning'
from dbo.[ApiKey] as c 
inner join EventRelatedDocument as erd on erd.RelatedDocumentId = c.Id
inner join Event as e on e.Id = erd.EventId
where Category = 'ApiKeyExpiryFirstWarning'
update dbo.[ApiKey] set [ExpirationWarning] = 'SecondWarning'
from dbo.[ApiKey] as c 
inner join EventRelatedDocument as erd on erd.RelatedDocumentId = c.Id
inner join Event as e on e.Id = erd.EventId
where Category = 'ApiKeyExpirySecondWarning'
update dbo.[ApiKey] set [ExpirationWarning] = 'Expired'
from dbo.[ApiKey] as c 
inner join EventRelatedDocument as erd on erd.RelatedDocumentId = c.Id
inner join Event as e on e.Id = erd.EventId
where Category = 'ApiKeyExpired'
");

            //We add the timestamp after the update so it doesn't impact the data version of the ApiKey record
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE dbo.[ApiKey] ADD [DataVersion] ROWVERSION NOT NULL".TrimStart('\n'));

            stopwatch.Stop();
            var timeTaken = stopwatch.Elapsed;
            log.LogInformation("Added and populated API Key ExpirationWarning columns within {0}", timeTaken);
        }
    }
}
