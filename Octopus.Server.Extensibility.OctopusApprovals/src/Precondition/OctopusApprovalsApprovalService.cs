/*
 * Binds the shared ITSM approval service to this provider: all behaviour comes from the
 * ApprovalService base. This type only supplies the Octopus approvals descriptor and exposes
 * itself as IOctopusApprovalsApprovalService.
 */
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Persistence;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.MessageContracts.Features.Approvals;

namespace Octopus.Server.Extensibility.OctopusApprovals.Precondition;

internal class OctopusApprovalsApprovalService(
    IDocumentStore<ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalDocumentStore,
    ISystemLog systemLog,
    ICanDeployCalculator canDeployCalculator,
    OctopusApprovalsProviderDescriptor providerDescriptor)
    : ApprovalService(serverTaskApprovalDocumentStore, systemLog, canDeployCalculator, providerDescriptor), IOctopusApprovalsApprovalService
{
}
