/*
 * Approvals version of the ITSM server task message contributor: it passes the approvals
 * configuration store, context builder, approval service, message generator and system log to the
 * generic base and adds no behaviour of its own.
 */
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.Extensibility.OctopusApprovals.Configuration;

namespace Octopus.Server.Extensibility.OctopusApprovals.Precondition;

class OctopusApprovalsServerTaskMessageContributor(
    IOctopusApprovalsConfigurationStore configStore,
    IItsmContextBuilder<OctopusApprovalsContext> contextBuilder,
    IOctopusApprovalsApprovalService approvalService,
    IServerTaskStatusMessageGenerator messageGenerator,
    ISystemLog systemLog) : ItsmServerTaskMessageContributor<OctopusApprovalsContext>(configStore, contextBuilder, approvalService, messageGenerator, systemLog)
{
}
