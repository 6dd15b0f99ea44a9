/*
 * Looks up the Jira Service Management change linked to a stored task approval, for the inherited
 * approval-update logic to act on. It matches the approval's connection id against the configured
 * connections, builds a change service for that connection through the factory, and fetches the
 * change by the approval's id. The task and approval stores, logger, expiry calculator, clock and
 * provider descriptor are passed straight to the base class, which holds all other behaviour.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Persistence;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.ITSM.Core.Precondition.ApprovalUpdates;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Configuration;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;
using Octopus.Time;
using Octopus.Core.Model.ServerTasks;
using Octopus.Server.MessageContracts.Features.Approvals;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Precondition
{
    class JsmApprovalUpdater : ApprovalUpdaterBase
    {
        private readonly IJiraServiceManagementIntegrationConfigurationStore jsmConfigStore;
        private readonly IJsmFactory<IItsmChangeService<JsmCreateChangeRequest>> changeServiceFactory;

        public JsmApprovalUpdater(
            IDocumentStore<ServerTask, string> serverTaskStore,
            IDocumentStore<ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalStore,
            IJiraServiceManagementIntegrationConfigurationStore jsmConfigStore,
            IJsmFactory<IItsmChangeService<JsmCreateChangeRequest>> changeServiceFactory,
            ISystemLog logger,
            IApprovalExpiryCalculator expiryCalculator,
            IClock clock,
            JsmProviderDescriptor providerDescriptor
        ) : base(
            serverTaskStore,
            serverTaskApprovalStore,
            logger,
            expiryCalculator,
            clock,
            providerDescriptor
        )
        {
            this.jsmConfigStore = jsmConfigStore;
            this.changeServiceFactory = changeServiceFactory;
        }

        /// <summary>
        /// A missing connection throws instead of returning null, so a null result here can only
        /// come from the change service's Get.
        /// </summary>
        protected override async Task<Change?> GetChange(ServerTaskApproval serverTaskApproval, CancellationToken cancellationToken)
        {
            var connection = GetConnection(serverTaskApproval.ConnectionId);
            if (connection == null)
            {
                throw new Exception("Cannot find Jira Service Management connection " + serverTaskApproval.ConnectionId);
            }
            
            var changeService = await this.changeServiceFactory.Create(connection, cancellationToken);
            var change = await changeService.Get(serverTaskApproval.ApprovalId, cancellationToken);

            return change;
        }

        private Connection? GetConnection(string connectionId)
        {
            // Connections are re-read from the configuration store on every call. Ids are compared
            // with exact, case-sensitive equality, and the first match wins if ids repeat.
            return this.jsmConfigStore.GetConnections().FirstOrDefault(conn => conn.Id == connectionId);
        }
    }
}
