/*
 * Hands out change services for the Octopus Approvals ITSM integration. Each Create call builds a
 * new OctopusApprovalsChangeService that shares the log and the read-only approval store injected
 * here. The returned service does not depend on the context, so every context yields an equivalent
 * service.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Persistence;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.OctopusApprovals.Model;
using Octopus.Server.Extensibility.OctopusApprovals.Precondition;
using Octopus.Server.MessageContracts.Features.Approvals;

namespace Octopus.Server.Extensibility.OctopusApprovals.Client
{
    internal class OctopusApprovalsChangeServiceFactory : IChangeServiceFactory<OctopusApprovalsCreateChangeRequest, OctopusApprovalsContext>
    {
        private readonly ISystemLog systemLog;
        private readonly IReadOnlyDocumentStore<ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalStore;

        public OctopusApprovalsChangeServiceFactory(
            ISystemLog systemLog,
            IReadOnlyDocumentStore<ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalStore
        )
        {
            this.systemLog = systemLog;
            this.serverTaskApprovalStore = serverTaskApprovalStore;
        }

        public async Task<IItsmChangeService<OctopusApprovalsCreateChangeRequest>> Create(OctopusApprovalsContext context, CancellationToken cancellationToken)
        {
            // The task is already complete, so the service is available to the caller without
            // waiting.
            await Task.CompletedTask;
            return new OctopusApprovalsChangeService(systemLog, serverTaskApprovalStore);
        }
    }
}
