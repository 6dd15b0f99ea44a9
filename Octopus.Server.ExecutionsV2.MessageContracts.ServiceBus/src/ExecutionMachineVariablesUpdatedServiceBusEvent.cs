/*
 * NServiceBus event carrying an updated VariableCollection for a modelling execution; unlike the
 * other messages here it uses a ModellingExecutionId instead of process, step and machine ids, and
 * the collection is kept by reference.
 */
using NServiceBus;
using Octopus.Variables;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    [MessageContract]
    public class ExecutionMachineVariablesUpdatedServiceBusEvent : IEvent
    {
        public ExecutionMachineVariablesUpdatedServiceBusEvent(
            ModellingExecutionId executionId,
            VariableCollection variables)
        {
            ExecutionId = executionId;
            Variables = variables;
        }

        public ModellingExecutionId ExecutionId { get; }

        public VariableCollection Variables { get; }
    }
}
