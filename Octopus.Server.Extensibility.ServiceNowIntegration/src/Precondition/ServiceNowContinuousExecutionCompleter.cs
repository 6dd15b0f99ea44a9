/*
 * Finishes the external change linked to a completed execution. Complete builds a context from the
 * execution and, for qualifying records, finds the stored approval for the task and provider. It
 * then resolves the connection recorded on that approval, chooses the target state and asks a
 * client from the factory to complete the change. The approval record is the link to both the
 * change and the connection, so a missing approval raises ServerTaskApprovalMissingException and
 * an unknown connection raises a plain Exception. A false result from the client is only logged as
 * a warning.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Extensions;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Core.Model.Variables;
using Octopus.Core.Persistence;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.Extensibility.ServiceNowIntegration.Client;
using Octopus.Server.Extensibility.ServiceNowIntegration.Configuration;
using Octopus.Server.Extensibility.ServiceNowIntegration.Domain;
using Octopus.Server.Extensibility.ServiceNowIntegration.License;
using Octopus.Server.Extensibility.ServiceNowIntegration.Metadata;
using Octopus.Server.Extensibility.ServiceNowIntegration.Model;
using Octopus.Server.MessageContracts.Features.Approvals;
using Octopus.Server.MessageContracts.Features.ServerTasks;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Precondition
{
    /// <summary>
    /// Moves the change request behind a continuous run to review or closed once the run has completed.
    /// Only records that are continuous and need approval are touched; every other execution
    /// returns without a query.
    /// </summary>
    public class ServiceNowContinuousExecutionCompleter : ICompleteChangeRequest
    {
        /// <summary>
        /// Asked for a client bound to the resolved connection each time Complete reaches the
        /// completion step.
        /// </summary>
        private readonly IServiceNowFactory<IItsmChangeService<ServiceNowCreateChangeRequest>> serviceNowChangeServiceFactory;
        private readonly IItsmContextBuilder<ServiceNowContext> serviceNowContextBuilder;
        private readonly IReadOnlyDocumentStore<ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalDocumentStore;
        private readonly IServiceNowIntegrationConfigurationStore configurationStore;
        private readonly ISystemLog systemLog;

        public ServiceNowContinuousExecutionCompleter(IServiceNowFactory<IItsmChangeService<ServiceNowCreateChangeRequest>> serviceNowChangeServiceFactory,
            IItsmContextBuilder<ServiceNowContext> serviceNowContextBuilder,
            IReadOnlyDocumentStore<ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalDocumentStore,
            ISystemLog systemLog,
            IServiceNowIntegrationConfigurationStore configurationStore)
        {
            this.serviceNowChangeServiceFactory = serviceNowChangeServiceFactory;
            this.serviceNowContextBuilder = serviceNowContextBuilder;
            this.serverTaskApprovalDocumentStore = serverTaskApprovalDocumentStore;
            this.systemLog = systemLog;
            this.configurationStore = configurationStore;
        }

        public async Task Complete(IExecution execution, CancellationToken ctx)
        {
            // The context is built for every execution, even those that are then skipped. It
            // supplies the continuous and approval flags, provider id, execution details and
            // project settings used below.
            var context = await serviceNowContextBuilder.Create(execution, ctx);

            if (context.IsContinuousDeploymentRecord && context.RequiresApproval)
            {
                // Converted to the server task id type so it can be matched against stored
                // approvals.
                var taskId = execution.TaskId.ToServerTaskId();

                //grab the approval task to get the created change number
                var serverTaskApproval = await serverTaskApprovalDocumentStore.Query()
                    .Where(a => a.ServerTaskId == taskId &&
                        a.ApprovalProviderId == context.ApprovalProviderId).FirstOrDefaultAsync(ctx);

                if (serverTaskApproval == null)
                {
                    // Thrown rather than logged; the review-state handler catches this exception
                    // type and turns it into a warning.
                    throw new ServerTaskApprovalMissingException(context.ApprovalProviderId, context.ExecutionId, context.ExecutionDescription);
                }

                var serviceNowConnection = GetConnection(serverTaskApproval);
                // The target is computed before the client is created, so an unknown connection
                // fails first.
                var stateTransitionTarget = GetStateTransitionTarget(context);

                var client = await serviceNowChangeServiceFactory.Create(serviceNowConnection, ctx);
                // Only Closed passes true; Review and None both pass false. For example, with no
                // project settings the target is Review, so false is sent.
                var result = await client.TryCompleteApprovedStandardChange(serverTaskApproval.ApprovalId, ctx, stateTransitionTarget == StateTransitionTarget.Closed);

                if (!result)
                {
                    // The message uses the change number from the approval and the enum name, for
                    // example 'Review'.
                    systemLog.Warn($"Investigation required: Change {serverTaskApproval.Change.Number} has not been moved to '{stateTransitionTarget}'");
                }
            }
        }

        /// <summary>
        /// Uses the first configured connection whose id equals the approval's ConnectionId. If
        /// none matches, it throws an Exception naming the provider and connection id.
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

        StateTransitionTarget GetStateTransitionTarget(ServiceNowContext context)
        {
            // With no project settings, a continuous record defaults to Review.
            if (context.ProjectExtensionSettings == null && context.IsContinuousDeploymentRecord)
                return StateTransitionTarget.Review;
            // Otherwise the project's configured target is used. None applies only when the
            // settings or that target are null.
            return context.ProjectExtensionSettings?.AutomaticStateTransitionTarget ?? StateTransitionTarget.None;
        }
    }
}
