/*
 * A Guid-backed id, generated from SequentialGuidValueGenerator.Single() or rebuilt from a known
 * Guid through the public constructor.
 */
using System;
using Octopus.Data.Model;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class ParallelRetentionExecutionId : GuidTinyType
    {
        public ParallelRetentionExecutionId(Guid value) : base(value)
        {
        }

        public ParallelRetentionExecutionId() : this(SequentialGuidValueGenerator.Single())
        {
        }
    }
}
