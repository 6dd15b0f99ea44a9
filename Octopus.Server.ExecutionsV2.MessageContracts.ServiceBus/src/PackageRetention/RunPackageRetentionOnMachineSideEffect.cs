/*
 * Requests that package retention run on one machine. It carries the machine snapshot, Calamari
 * execution parameters, a name, the ids of the process, step and retention command, and a
 * correlation id. RunPackageRetentionOnMachineSucceededEvent and
 * RunPackageRetentionOnMachineFailedEvent carry the same three execution id types.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageRetention
{
    /// <summary>
    /// ISideEffect comes from Octopus.ServiceBus.Abstractions. The two id interfaces are satisfied
    /// by the ProcessExecutionId and StepExecutionId properties below.
    /// </summary>
    public class RunPackageRetentionOnMachineSideEffect :
        ISideEffect,
        IHaveProcessExecutionId,
        IHaveStepExecutionId
        
    {
        public RunPackageRetentionOnMachineSideEffect(
            ProcessExecutionId processExecutionId,
            StepExecutionId stepExecutionId,
            PackageRetentionOnMachineCommandExecutionId packageRetentionOnMachineCommandExecutionId,
            string name,
            ExecutionsMachineDto machine,
            CalamariExecutionParametersDto executionParameters,
            CorrelationId correlationId
        )
        {
            ProcessExecutionId = processExecutionId;
            StepExecutionId = stepExecutionId;
            PackageRetentionOnMachineCommandExecutionId = packageRetentionOnMachineCommandExecutionId;
            Name = name;
            Machine = machine;
            ExecutionParameters = executionParameters;
            CorrelationId = correlationId;
        }
        public ProcessExecutionId ProcessExecutionId { get;  }
        public StepExecutionId StepExecutionId { get;  }
        public PackageRetentionOnMachineCommandExecutionId PackageRetentionOnMachineCommandExecutionId { get; }
        public string Name { get; }
        public ExecutionsMachineDto Machine { get; }
        public CalamariExecutionParametersDto ExecutionParameters { get; }
        public CorrelationId CorrelationId { get; }
    }
}
