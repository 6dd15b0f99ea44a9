/*
 * Strongly typed Guid ID for WaitForArgoCDPullRequestsMerged executions; the parameterless
 * constructor creates a fresh random Guid.
 */
using System;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;

public class WaitForArgoCDPullRequestsMergedExecutionId : GuidTinyType
{
    public WaitForArgoCDPullRequestsMergedExecutionId(Guid value) : base(value)
    {
    }

    public WaitForArgoCDPullRequestsMergedExecutionId() : this(Guid.NewGuid())
    {
    }
}
