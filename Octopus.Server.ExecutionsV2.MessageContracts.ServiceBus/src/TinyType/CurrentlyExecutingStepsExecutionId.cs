/*
 * Guid-backed id type; the parameterless constructor wraps SequentialGuidValueGenerator.Single(),
 * the other wraps a caller-supplied Guid.
 */
using System;
using Octopus.Data.Model;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class CurrentlyExecutingStepsExecutionId : GuidTinyType
    {
        public CurrentlyExecutingStepsExecutionId(Guid value) : base(value)
        {
        }

        public CurrentlyExecutingStepsExecutionId() : this(SequentialGuidValueGenerator.Single())
        {
        }
    }
}
