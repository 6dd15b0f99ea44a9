/*
 * Wraps a Guid in its own identifier type built on the GuidTinyType base.
 */
using System;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class ParallelMachineExecutionId : GuidTinyType
    {
        public ParallelMachineExecutionId(Guid value) : base(value)
        {
        }

        /// <summary>
        /// Each parameterless construction gets a new random Guid.
        /// </summary>
        public ParallelMachineExecutionId() : this(Guid.NewGuid())
        {
        }
    }
}
