/*
 * Recomputes the ExpirationWarning status of every certificate from stored event history; export
 * sets are left unchanged. The SQL runs as a sequence of updates in which a later write overrides
 * an earlier one, so the order of the statements decides the final value. The elapsed time of the
 * whole pass is then logged.
 */
using System.Diagnostics;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;

namespace Octopus.Upgraders.UpgradeScripts;

class Script0370UpdateCertificateExpirationWarningStatusColumn : UpgradeScript
{
    public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
    {
    }

    public override void UpgradeSql(IDbCommandExecutor commandExecutor, DbUp.Engine.Output.IUpgradeLog log)
    {
        var stopWatch = Stopwatch.StartNew();
        
        // Resets every row first, so a certificate that matches none of the later updates ends as
        // 'None'.
        commandExecutor.ExecuteNonQuery("update dbo.[Certificate] set [ExpirationWarning] = 'None'");
        
        // Any certificate that expired at or before the oldest recorded event is marked 'Expired'.
        // If the event table is empty, min() is NULL, the comparison is unknown, and no row
        // changes.
        commandExecutor.ExecuteNonQuery(@"
declare @earliestEventDate datetimeoffset = (select min(Occurred) from event);
update dbo.[Certificate] set [ExpirationWarning] = 'Expired' where NotAfter <= @earliestEventDate
");

        // The three updates run in this order: FirstWarning, then SecondWarning, then Expired.
        // Only events that occurred after the certificate was created count. A certificate with
        // both warning events therefore ends as 'SecondWarning', and an expiry event overrides
        // both.
        commandExecutor.ExecuteNonQuery(@"
update dbo.[Certificate] set [ExpirationWarning] = 'FirstWarning'
from dbo.[Certificate] as c 
inner join EventRelatedDocument as erd on erd.RelatedDocumentId = c.Id
inner join Event as e on e.Id = erd.EventId
where Category = 'CertificateExpiryFirstWarning'
  and e.Occurred > c.Created

update dbo.[Certificate] set [ExpirationWarning] = 'SecondWarning'
from dbo.[Certificate] as c 
inner join EventRelatedDocument as erd on erd.RelatedDocumentId = c.Id
inner join Event as e on e.Id = erd.EventId
where Category = 'CertificateExpirySecondWarning'
  and e.Occurred > c.Created

update dbo.[Certificate] set [ExpirationWarning] = 'Expired'
from dbo.[Certificate] as c 
inner join EventRelatedDocument as erd on erd.RelatedDocumentId = c.Id
inner join Event as e on e.Id = erd.EventId
where Category = 'CertificateExpired'
  and e.Occurred > c.Created
");
        
        stopWatch.Stop();
        var ellapsedTime = stopWatch.Elapsed;
        
        log.LogInformation("Populated ExpirationWarning column within {0}", ellapsedTime);
    }
}
