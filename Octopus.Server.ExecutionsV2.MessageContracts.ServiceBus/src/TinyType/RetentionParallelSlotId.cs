/*
 * A Guid-backed id, generated from SequentialGuidValueGenerator.Single() or rebuilt from a known
 * Guid through the public constructor.
 */
using System;
using Octopus.Data.Model;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class RetentionParallelSlotId : GuidTinyType
    {
        public RetentionParallelSlotId(Guid value) : base(value)
        {
        }

        public RetentionParallelSlotId() : this(SequentialGuidValueGenerator.Single())
        {
        }
    }
}
