/*
 * Reports which change-request linkage was chosen for an ITSM-controlled execution as a
 * behavioural analytics event. Any exception while building or posting the event is caught and
 * logged as a warning, so telemetry failures never reach the caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Extensions;
using Octopus.Core.Features.Telemetry.BehaviouralTelemetry.Amplitude;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.MessageContracts.Features.Users;
using Octopus.Time;
using Serilog;

namespace Octopus.Server.Extensibility.ITSM.Core.Telemetry;

class ItsmAnalytics : IItsmAnalytics
{
    readonly IAmplitudeAnalyticsService analyticsService;
    readonly ILogger logger;
    readonly IClock clock;

    public ItsmAnalytics(IAmplitudeAnalyticsService analyticsService, ILogger logger, IClock clock)
    {
        this.analyticsService = analyticsService;
        this.logger = logger;
        this.clock = clock;
    }

    /// <summary>
    /// Builds a single event from the context and posts it.
    /// </summary>
    public async Task ReportExecutionMappingCreated(ItsmExecutionContext context, LinkageMechanism linkage,
        CancellationToken cancellationToken)
    {
        try
        {
            // The "manually linked" flag is true exactly when the user supplied a change request
            // number. The event time comes from the injected clock in UTC.
            var userAction = new ControlledDeployApprovalSelected(
                context.ExecutionId,
                context.Execution.DeployedById.ToUserId(),
                context.Execution.ProjectId,
                context.UserSpecifiedChangeRequestNumber != null,
                context.IsUsingStandardChangeTemplate,
                linkage.ToString(),
                context.ApprovalProviderId,
                clock.GetUtcTime());
            await analyticsService.PostBackendEvents(new[] { userAction }, cancellationToken);
        }
        catch (Exception ex)
        {
            // The catch covers every exception, including cancellation, so a cancelled post also
            // ends here as a warning.
            logger.Warning(ex, "Failed to send telemetry event");
        }
    }
}
