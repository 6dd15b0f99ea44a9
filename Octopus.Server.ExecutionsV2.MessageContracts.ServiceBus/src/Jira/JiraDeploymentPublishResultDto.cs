/*
 * Result of publishing a deployment to Jira, holding block, info, warning, error and
 * failure-reason texts. Each is a SensitiveString, set once in the constructor with no null checks
 * and exposed read-only.
 */
using Octopus.Data.Model;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.Jira;

public class JiraDeploymentPublishResultDto
{

    public JiraDeploymentPublishResultDto(SensitiveString block, SensitiveString info, SensitiveString warning, SensitiveString error, SensitiveString failureReason)
    {
        Block = block;
        Info = info;
        Warning = warning;
        Error = error;
        FailureReason = failureReason;
    }

    public SensitiveString Block { get; }
    public SensitiveString Info { get; }
    public SensitiveString Warning { get; }
    public SensitiveString Error { get; }
    public SensitiveString FailureReason { get; }
}
