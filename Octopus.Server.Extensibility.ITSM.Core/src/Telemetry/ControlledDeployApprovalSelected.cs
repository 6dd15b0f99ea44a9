using System;
using Octopus.Core.Extensions;
using Octopus.Core.Features.Telemetry.BehaviouralTelemetry.Amplitude;
using Octopus.Core.Features.Telemetry.BehaviouralTelemetry.Events;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.MessageContracts.Features.Approvals;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Users;
using Octopus.TinyTypes;
using Serilog;

namespace Octopus.Server.Extensibility.ITSM.Core.Telemetry;

/// <summary>
/// Analytics event sent when a deployment is linked to an approval provider; both flags are sent as
/// "True" or "False" strings.
/// </summary>
class ControlledDeployApprovalSelected : UserBehaviouralAnalyticsEvent
{
    /// <summary>
    ///     The two boolean properties are required to help us understand in what circumstances the "Manually Link Change Request"
    ///     setting is in use in rollout, so we can make decisions about it's future.
    /// </summary>
    public ControlledDeployApprovalSelected(string deploymentId,
        UserId userId,
        ProjectId projectId,
        bool manuallyLinkedSpecified,
        bool standardChange,
        string linkage,
        ApprovalProviderId approvalProviderId,
        DateTimeOffset time)
        : base("Controlled Deployment Approval Selected", userId, time)
    {
        // Only the project id is anonymized; the deployment id and provider id are sent as they
        // are.
        SetAnonymizedEventProperty("Project Id", projectId.Value)
            .SetEventProperty("Resource Type", "Deploy Release")
            .SetEventProperty("Resource Id", deploymentId)
            .SetEventProperty("Manually Link Specified", manuallyLinkedSpecified.ToString())
            .SetEventProperty("Standard Change Specified", standardChange.ToString())
            .SetEventProperty("Linkage Method", linkage ?? string.Empty)
            .SetEventProperty("Approval Provider", approvalProviderId.Value);
    }
}
