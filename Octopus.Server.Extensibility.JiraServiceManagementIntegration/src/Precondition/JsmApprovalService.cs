/*
 * Gives the shared approval service its Jira Service Management identity; all behaviour comes from
 * the ApprovalService base, built with the task approval store, log, deploy calculator and this
 * provider descriptor.
 */
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Persistence;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.MessageContracts.Features.Approvals;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Precondition;

/// <summary>
/// Takes the concrete descriptor type, which the module registers AsSelf.
/// </summary>
class JsmApprovalService(
    IDocumentStore<ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalDocumentStore,
    ISystemLog systemLog,
    ICanDeployCalculator canDeployCalculator,
    JsmProviderDescriptor providerDescriptor)
    : ApprovalService
        (serverTaskApprovalDocumentStore, systemLog, canDeployCalculator, providerDescriptor),
        IJsmApprovalService;
