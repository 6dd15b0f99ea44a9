using System.Diagnostics;
using DbUp.Engine;
using DbUp.Engine.Output;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts
{
    /// <summary>
    /// Adds Certificate.ExpirationWarning and fills it in from the event history.
    /// </summary>
    class Script0359AddExpirationWarningColumn : UpgradeScript
    {
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            // Do nothing;
        }

        // Slow for large historical data sets so we need to time the behavious so we can improve it in the future.
        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            //We maintain the history of events and we look through it here to figure out if a certificate has expired previously in the past.
            //We do this so we can raise a new certificate expiry event and have the triggers in the system function correctly.
            //If this becomes too expensive we can record this historical event at the time at expiry going forward and instead of looking for the latest event that caused the Certificate to expire, we can look for
            //the specific "CertificateExpiry" event.
            var stopwatch = Stopwatch.StartNew();
            // The default constraint fills existing rows with 'None' so the NOT NULL column can be
            // added. It is then dropped, so later inserts must supply a value themselves.
            commandExecutor.ExecuteNonQuery(@"
ALTER TABLE dbo.[Certificate] ADD [ExpirationWarning] NVARCHAR(16) CONSTRAINT [DF__Certificate_ExpirationWarning_Default] DEFAULT ('None') NOT NULL
ALTER TABLE dbo.[Certificate] DROP CONSTRAINT [DF__Certificate_ExpirationWarning_Default]
");
            // A certificate that expired before the earliest recorded event has no expiry event to
            // find, so it is marked 'Expired' directly. If the Event table is empty, min() gives
            // NULL, the comparison is never true, and no rows change.
            commandExecutor.ExecuteNonQuery(@"
declare @earliestEventDate datetimeoffset = (select min(Occurred) from event);
update dbo.[Certificate] set [ExpirationWarning] = 'Expired' where NotAfter <= @earliestEventDate
");

            // These updates run in order of increasing severity, so a certificate with several
            // matching events ends up in its most advanced state. For example, a certificate with
            // both a FirstWarning and an Expired event ends as 'Expired'.
            commandExecutor.ExecuteNonQuery(@"
update dbo.[Certificate] set [ExpirationWarning] = 'FirstWarning'
from dbo.[Certificate] as c 
inner join EventRelatedDocument as erd on erd.RelatedDocumentId = c.Id
inner join Event as e on e.Id = erd.EventId
where Category = 'CertificateExpiryFirstWarning'

update dbo.[Certificate] set [ExpirationWarning] = 'SecondWarning'
from dbo.[Certificate] as c 
inner join EventRelatedDocument as erd on erd.RelatedDocumentId = c.Id
inner join Event as e on e.Id = erd.EventId
where Category = 'CertificateExpirySecondWarning'

update dbo.[Certificate] set [ExpirationWarning] = 'Expired'
from dbo.[Certificate] as c 
inner join EventRelatedDocument as erd on erd.RelatedDocumentId = c.Id
inner join Event as e on e.Id = erd.EventId
where Category = 'CertificateExpired'
");

            stopwatch.Stop();
            var timeTaken = stopwatch.Elapsed;
            log.LogInformation("Added and populated ExpirationWarning column within {0}", timeTaken);
        }
    }
}
