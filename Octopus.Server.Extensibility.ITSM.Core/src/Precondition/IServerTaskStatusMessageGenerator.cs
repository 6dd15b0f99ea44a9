/*
 * Turns an approval check result into a server task status message, in plain or Markdown form.
 */
using Octopus.Core.Model.ServerTasks;

namespace Octopus.Server.Extensibility.ITSM.Core.Precondition;

public interface IServerTaskStatusMessageGenerator
{
    ServerTaskStatusMessage Generate(ApprovalCheckResult approvalCheckResult);
    ServerTaskStatusMessage GenerateMarkdown(ApprovalCheckResult approvalCheckResult);
}
