/*
 * Reports telemetry when an execution is mapped to a change, including which linkage mechanism was
 * used.
 */
using System.Threading.Tasks;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;

namespace Octopus.Server.Extensibility.ITSM.Core.Telemetry;

public interface IItsmAnalytics
{
    Task ReportExecutionMappingCreated(ItsmExecutionContext context, LinkageMechanism linkage, CancellationToken cancellationToken);
}
