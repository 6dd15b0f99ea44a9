/*
 * Guid-backed id type; the parameterless constructor wraps SequentialGuidValueGenerator.Single(),
 * the other a caller-supplied Guid.
 */
using System;
using Octopus.Data.Model;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class StepsExecutionParallelSlotId : GuidTinyType
    {
        public StepsExecutionParallelSlotId(Guid value) : base(value)
        {
        }

        public StepsExecutionParallelSlotId() : this(SequentialGuidValueGenerator.Single())
        {
        }
    }
}
