/*
 * Gives ServiceNow its own approval service type by passing the task-approval document store,
 * system log, deploy calculator and ServiceNow provider descriptor straight to the shared ITSM
 * ApprovalService; it adds no behaviour of its own, so all approval logic comes from the base
 * class.
 */
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.MessageContracts.Features.Approvals;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Precondition;

/// <summary>
/// Service for working with ServiceNow Change Requests with the Octopus domain.
/// </summary>
internal class ServiceNowApprovalService : ApprovalService, IServiceNowApprovalService
{
    public ServiceNowApprovalService(
        IDocumentStore<Core.Model.ServerTaskApproval.ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalDocumentStore,
        Diagnostics.ISystemLog systemLog, ICanDeployCalculator canDeployCalculator,
        ServiceNowProviderDescriptor providerDescriptor)
        : base(serverTaskApprovalDocumentStore, systemLog, canDeployCalculator, providerDescriptor)
    {
    }
}
