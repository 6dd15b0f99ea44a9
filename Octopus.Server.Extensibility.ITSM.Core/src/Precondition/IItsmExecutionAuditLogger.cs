/*
 * Records an audit entry for an execution context; the change may be null.
 */
using System.Threading;
using Octopus.Core.Model.ServerTaskApproval;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition;

public interface IItsmExecutionAuditLogger
{
    Task CreateAuditLogEntry(ItsmExecutionContext context, Change? change, CancellationToken cancellationToken);
}
