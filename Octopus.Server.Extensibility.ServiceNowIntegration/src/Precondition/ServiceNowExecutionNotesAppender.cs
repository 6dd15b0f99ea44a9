/*
 * Supplies the ServiceNow-specific parts of a generic work-notes appender. The first is a gate
 * that requires both the integration and work notes to be enabled in configuration. The second
 * posts a note to the change behind an approval. The context builder, description generator and
 * approval store go straight to the base class. Posting resolves the connection recorded on the
 * approval, gets a client for it from the factory, and adds the description as a work note against
 * the approval id.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Extensions;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.Extensibility.ServiceNowIntegration.Client;
using Octopus.Server.Extensibility.ServiceNowIntegration.Configuration;
using Octopus.Server.Extensibility.ServiceNowIntegration.Domain;
using Octopus.Server.Extensibility.ServiceNowIntegration.Model;
using Octopus.Server.MessageContracts.Features.Approvals;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Precondition
{
    public class ServiceNowExecutionNotesAppender : WorkNotesAppender<ServiceNowContext>
    {
        private readonly IServiceNowFactory<IItsmChangeService<ServiceNowCreateChangeRequest>> serviceNowChangeServiceFactory;
        private readonly IServiceNowIntegrationConfigurationStore configurationStore;

        public ServiceNowExecutionNotesAppender(IItsmContextBuilder<ServiceNowContext> serviceNowContextBuilder,
            IChangeDescriptionGenerator descriptionGenerator,
            IReadOnlyDocumentStore<ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalDocumentStore,
            IServiceNowFactory<IItsmChangeService<ServiceNowCreateChangeRequest>> serviceNowChangeServiceFactory,
            IServiceNowIntegrationConfigurationStore serviceNowIntegrationConfigurationStore)
            : base(serviceNowContextBuilder, descriptionGenerator, serverTaskApprovalDocumentStore)
        {
            this.serviceNowChangeServiceFactory = serviceNowChangeServiceFactory;
            configurationStore = serviceNowIntegrationConfigurationStore;
        }

        protected override bool ChangeRequestWorkNotesAreRequired()
        {
            // Both flags must be true; with the integration disabled, the work-notes setting alone
            // has no effect.
            return configurationStore.IsEnabled() && configurationStore.WorkNotesIsEnabled();
        }

        protected override async Task AddNoteToApproval(ServerTaskApproval serverTaskApproval, string description,
            CancellationToken cancellationToken)
        {
            // The connection lookup can throw before any client is created, so no note is sent in
            // that case.
            var serviceNowConnection = GetConnection(serverTaskApproval);
            var client = await serviceNowChangeServiceFactory.Create(serviceNowConnection, cancellationToken);

            // The approval id identifies the change to the client here.
            await client.AddWorkNote(serverTaskApproval.ApprovalId, description, cancellationToken);
        }

        /// <summary>
        /// Uses the same lookup as the completer: the first configured connection whose id equals
        /// the approval's, otherwise an Exception naming the provider and connection id.
        /// </summary>
        ServiceNowIntegrationConnection GetConnection(ServerTaskApproval serverTaskApproval)
        {
            var connection = configurationStore.GetConnections().FirstOrDefault(c => c.Id == serverTaskApproval.ConnectionId);
            if (connection == null)
            {
                throw new Exception($"Cannot find {serverTaskApproval.ApprovalProviderId.Value} connection {serverTaskApproval.ConnectionId}");
            }
            return connection;
        }
    }
}
