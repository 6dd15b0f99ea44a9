/*
 * Guid-backed id type for a worker-releasing execution, whose parameterless constructor takes its
 * value from SequentialGuidValueGenerator.Single().
 */
using System;
using Octopus.Data.Model;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.WorkerLeasing
{
    public class WorkerReleasingExecutionId : GuidTinyType
    {
        public WorkerReleasingExecutionId() : this(SequentialGuidValueGenerator.Single())
        {
        }

        public WorkerReleasingExecutionId(Guid value) : base(value)
        {
        }
    }
}
