/*
 * Defines two messages for running scripts over SSH. The first is a side effect that starts a
 * script on a machine. It carries every execution id from process down to script, the machine
 * snapshot, the scripts and isolation settings, optional bootstrapper arguments and files, and
 * progress settings. The second is a command that checks whether such a script is still running.
 * It repeats the execution ids found on the start message and adds a count of updates received.
 */
using System;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ScriptFileSpec;
using Octopus.ServiceBus.Abstractions;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.PackageAcquisition;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Tentacle.Contracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.Ssh
{
    public class StartSshScriptSideEffect :
        IHaveStartExecuteScriptCommandData,
        IHaveProcessExecutionId,
        IHaveStepExecutionId,
        ICanHaveMachineExecutionId,
        IAtMostOnceSideEffect
    {
        /// <summary>
        /// The body assigns fields in a different order from the parameters. Each assignment is
        /// independent, so that order has no effect. Callers must still follow the parameter order,
        /// where five id types sit next to each other and are easy to swap.
        /// </summary>
        public StartSshScriptSideEffect(
            ScriptExecutionId scriptExecutionId,
            ProcessExecutionId processExecutionId,
            StepExecutionId stepExecutionId,
            MachineExecutionId machineExecutionId,
            ActionExecutionId actionExecutionId,
            CalamariExecutionId calamariExecutionId,
            ExecutionsMachineDto machine,
            CalamariExecutionPhase? calamariExecutionPhase,
            ScriptCollection scripts,
            ScriptIsolationLevel scriptIsolationLevel,
            string? isolationMutexName,
            TimeSpan? isolationMutexTimeout,
            string[]? bootstrapperArguments,
            ScriptFileWithContent[]? scriptFiles,
            string? actionId,
            MachineId deploymentTargetOnBehalfOf,
            CorrelationId taskLogCorrelationId,
            StepwiseConfiguration progressUpdateConfiguration
        )
        {
            ScriptExecutionId = scriptExecutionId;
            ProcessExecutionId = processExecutionId;
            CalamariExecutionId = calamariExecutionId;
            ActionId = actionId;
            DeploymentTargetOnBehalfOf = deploymentTargetOnBehalfOf;
            StepExecutionId = stepExecutionId;
            MachineExecutionId = machineExecutionId;
            ActionExecutionId = actionExecutionId;
            Machine = machine;
            CalamariExecutionPhase = calamariExecutionPhase;
            Scripts = scripts;
            ScriptIsolationLevel = scriptIsolationLevel;
            IsolationMutexName = isolationMutexName;
            IsolationMutexTimeout = isolationMutexTimeout;
            BootstrapperArguments = bootstrapperArguments;
            ScriptFiles = scriptFiles;
            TaskLogCorrelationId = taskLogCorrelationId;
            ProgressUpdateConfiguration = progressUpdateConfiguration;
        }
        public ScriptExecutionId ScriptExecutionId { get;  }
        public ProcessExecutionId ProcessExecutionId { get;  }
        public CalamariExecutionId CalamariExecutionId { get; }
        public string? ActionId { get; }
        /// <summary>
        /// The property is declared nullable even though the constructor parameter is not, so code
        /// reading it should still handle null.
        /// </summary>
        public MachineId? DeploymentTargetOnBehalfOf { get; }
        public StepExecutionId StepExecutionId { get; }
        public MachineExecutionId MachineExecutionId { get; }
        public ActionExecutionId ActionExecutionId { get; }
        public ExecutionsMachineDto Machine { get; }
        public CalamariExecutionPhase? CalamariExecutionPhase { get; }
        public ScriptCollection Scripts { get; }
        public ScriptIsolationLevel ScriptIsolationLevel { get; }
        /// <summary>
        /// The mutex name and timeout are separately nullable, so either can be supplied without
        /// the other. Nothing here ties them to ScriptIsolationLevel.
        /// </summary>
        public string? IsolationMutexName { get; }
        public TimeSpan? IsolationMutexTimeout { get; }
        public string[]? BootstrapperArguments { get; }

        /// <summary>
        /// This property is marked for the NServiceBus data bus, which sends the value outside the
        /// message body so large file contents need not travel inline. It is the one property in
        /// this class with a public setter.
        /// </summary>
        [DataBusProperty]
        public ScriptFileWithContent[]? ScriptFiles { get; set; }
        public CorrelationId TaskLogCorrelationId { get; }
        public StepwiseConfiguration ProgressUpdateConfiguration { get; }
    }
    
    
    /// <summary>
    /// Command that asks whether a started SSH script is still running. It carries no machine
    /// snapshot or script payload, only ids and an update count.
    /// </summary>
    public class VerifySshScriptStillRunningCommand : ICanHaveMachineExecutionId, IVerifyLongRunningOperationCommand, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveActionExecutionId
    {
        public VerifySshScriptStillRunningCommand(CalamariExecutionId calamariExecutionId,
            ScriptExecutionId scriptExecutionId,
            ProcessExecutionId processExecutionId,
            StepExecutionId stepExecutionId, 
            MachineExecutionId machineExecutionId,
            ActionExecutionId actionExecutionId,
            int updatesReceivedCountSnapshot)
        {
            CalamariExecutionId = calamariExecutionId;
            ScriptExecutionId = scriptExecutionId;
            ProcessExecutionId = processExecutionId;
            ActionExecutionId = actionExecutionId;
            StepExecutionId = stepExecutionId;
            MachineExecutionId = machineExecutionId;
            // The count is stored as an unchecked int, so zero and negative values pass through.
            UpdatesReceivedCountSnapshot = updatesReceivedCountSnapshot;
        }

        public CalamariExecutionId CalamariExecutionId { get; }
        public ScriptExecutionId ScriptExecutionId { get;  }
        public ProcessExecutionId ProcessExecutionId { get; }
        public ActionExecutionId ActionExecutionId { get;  }
        public StepExecutionId StepExecutionId { get; }
        public MachineExecutionId MachineExecutionId { get; }
        public int UpdatesReceivedCountSnapshot { get; }
    }
}
