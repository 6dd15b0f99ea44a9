/*
 * A Guid-backed id, generated from SequentialGuidValueGenerator.Single() or rebuilt from a known
 * Guid through the public constructor.
 */
using System;
using Octopus.Data.Model;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class KnownExecutionErrorId : GuidTinyType
    {
        public KnownExecutionErrorId(Guid value) : base(value)
        {
        }

        public KnownExecutionErrorId() : this(SequentialGuidValueGenerator.Single())
        {
        }
    }
}
