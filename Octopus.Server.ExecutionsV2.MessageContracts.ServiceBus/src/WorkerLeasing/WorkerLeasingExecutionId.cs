/*
 * Guid-backed id type for a worker-leasing execution, whose parameterless constructor takes its
 * value from SequentialGuidValueGenerator.Single().
 */
using System;
using Octopus.Data.Model;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.WorkerLeasing
{
    public class WorkerLeasingExecutionId : GuidTinyType
    {
        public WorkerLeasingExecutionId() : this(SequentialGuidValueGenerator.Single())
        {
        }

        public WorkerLeasingExecutionId(Guid value) : base(value)
        {
        }
    }
}
