/*
 * Guid-backed tiny type for Jira execution IDs; the parameterless constructor generates a fresh
 * value with Guid.NewGuid.
 */
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.Jira;

public class JiraExecutionId : GuidTinyType
{

    public JiraExecutionId(Guid value) : base(value)
    {
    }

    public JiraExecutionId() : this(Guid.NewGuid())
    {
    }
}
