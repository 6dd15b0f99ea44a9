/*
 * Strongly typed Guid ID for TriggerArgoCDSync executions; the parameterless constructor creates a
 * fresh random Guid.
 */
using System;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;

public class TriggerArgoCDSyncExecutionId : GuidTinyType
{
    public TriggerArgoCDSyncExecutionId(Guid value) : base(value)
    {
    }

    public TriggerArgoCDSyncExecutionId() : this(Guid.NewGuid())
    {
    }
}
