/*
 * Adds work notes to the JSM change linked to a server task approval. The base appender is given
 * the context builder, description generator and approval store. This class supplies two things:
 * the check on whether notes are wanted, and the delivery of one note. Delivery looks up the
 * approval's connection, builds a change service from it, and calls AddWorkNote with the
 * approval's ApprovalId.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Configuration;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;
using Octopus.Server.MessageContracts.Features.Approvals;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Precondition
{
    /// <summary>
    /// Adds progress notes to the change issue that is linked to an approval.
    /// </summary>
    class JsmExecutionNotesAppender : WorkNotesAppender<JsmContext>
    {
        /// <summary>
        /// Builds a change service for a given connection, one per note written.
        /// </summary>
        private readonly IJsmFactory<IItsmChangeService<JsmCreateChangeRequest>> changeServiceFactory;
        /// <summary>
        /// Provides the enabled flags and the connections that approvals refer to by id.
        /// </summary>
        private readonly IJiraServiceManagementIntegrationConfigurationStore configurationStore;
        public JsmExecutionNotesAppender(
            IItsmContextBuilder<JsmContext> contextBuilder,
            IChangeDescriptionGenerator descriptionGenerator,
            IReadOnlyDocumentStore<ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalDocumentStore,
            IJsmFactory<IItsmChangeService<JsmCreateChangeRequest>> changeServiceFactory,
            IJiraServiceManagementIntegrationConfigurationStore configurationStore)
            : base(contextBuilder, descriptionGenerator, serverTaskApprovalDocumentStore)
        {
            this.changeServiceFactory = changeServiceFactory;
            this.configurationStore = configurationStore;
        }

        /// <summary>
        /// If the integration is disabled but work notes are on, this returns false.
        /// </summary>
        protected override bool ChangeRequestWorkNotesAreRequired()
        {
            // Notes are written only when the integration itself and work notes are both enabled.
            return configurationStore.IsEnabled() && configurationStore.WorkNotesIsEnabled();
        }

        /// <summary>
        /// The steps run in order: connection lookup, then service creation, then the note. A
        /// missing connection throws before the factory or the remote call is reached.
        /// </summary>
        protected override async Task AddNoteToApproval(ServerTaskApproval serverTaskApproval, string description, CancellationToken cancellationToken)
        {
            var connection = GetConnection(serverTaskApproval);
            var changeService = await this.changeServiceFactory.Create(connection, cancellationToken);
            await changeService.AddWorkNote(serverTaskApproval.ApprovalId, description, cancellationToken);
        }

        /// <summary>
        /// Unlike the context builder, this lookup throws when the connection is missing, because a
        /// note cannot be sent without one.
        /// </summary>
        private Connection GetConnection(ServerTaskApproval serverTaskApproval)
        {
            // The first configured connection whose Id equals the ConnectionId stored on the
            // approval is used.
            var connection = this.configurationStore.GetConnections().FirstOrDefault(c => c.Id == serverTaskApproval.ConnectionId);
            if (connection is null)
            {
                // The message names the approval's provider id together with the missing
                // connection id.
                throw new Exception("Cannot find " + serverTaskApproval.ApprovalProviderId.Value + " connection " + serverTaskApproval.ConnectionId);
            }

            return connection;
        }
    }
}
