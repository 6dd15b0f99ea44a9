/*
 * Raised when a change-controlled execution has no server task approval record; the last
 * constructor builds its message from the provider, execution id and description.
 */
using System;
using Octopus.Server.MessageContracts.Features.Approvals;
namespace Octopus.Server.Extensibility.ITSM.Core;

public class ServerTaskApprovalMissingException : Exception
{
    public ServerTaskApprovalMissingException()
    {
    }

    public ServerTaskApprovalMissingException(string message) : base(message)
    {
    }

    public ServerTaskApprovalMissingException(string message, Exception innerException) : base(message,
        innerException)
    {
    }

    /// <summary>
    /// Yields a message such as "No server task approval for &lt;provider&gt; change controlled
    /// &lt;description&gt; with id &lt;id&gt;".
    /// </summary>
    public ServerTaskApprovalMissingException(ApprovalProviderId approvalProviderId, string executionId,
        string executionDescription)
        : this(
            $"No server task approval for {approvalProviderId} change controlled {executionDescription} with id {executionId}")
    {
    }
}
