/*
 * Specializes the generic start-of-task log appender for the JSM context. It passes the context
 * builder, the approval store and a fixed provider name to the base class.
 */
using Octopus.Core.Persistence;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;
using Octopus.Server.MessageContracts.Features.Approvals;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Precondition;

internal class JsmStartTaskLogAppender(
    IItsmContextBuilder<JsmContext> contextBuilder,
    IReadOnlyDocumentStore<ServerTaskApproval, ServerTaskApprovalId> serverTaskApprovalDocumentStore) : 
        StartTaskLogAppender<JsmContext>(contextBuilder, serverTaskApprovalDocumentStore, ProviderName)
{
    /// <summary>
    /// A constant, so that it can be used in the primary-constructor base call above.
    /// </summary>
    private const string ProviderName = "Jira Service Management";
}
