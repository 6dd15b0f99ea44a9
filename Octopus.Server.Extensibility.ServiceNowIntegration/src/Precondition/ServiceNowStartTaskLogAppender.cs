/*
 * Specializes the generic start-of-task log appender for the ServiceNow context. It supplies the
 * context builder, the approval store and a fixed provider name, and all behaviour comes from the
 * base.
 */
using Octopus.Core.Persistence;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.Extensibility.ServiceNowIntegration.Domain;
using Octopus.Server.MessageContracts.Features.Approvals;
using Octopus.Core.Model.ServerTaskApproval;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Precondition
{
    public class ServiceNowStartTaskLogAppender : StartTaskLogAppender<ServiceNowContext>
    {
        /// <summary>
        /// Handed to the base constructor as its third argument.
        /// </summary>
        private const string ProviderName = "ServiceNow";

        public ServiceNowStartTaskLogAppender(IItsmContextBuilder<ServiceNowContext> contextBuilder,
            IReadOnlyDocumentStore<ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalDocumentStore)
            : base(contextBuilder, serverTaskApprovalDocumentStore, ProviderName)
        {
        }
    }
}
