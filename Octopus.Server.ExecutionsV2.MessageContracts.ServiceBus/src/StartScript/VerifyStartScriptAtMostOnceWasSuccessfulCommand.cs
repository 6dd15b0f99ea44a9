/*
 * An NServiceBus command carrying the identifiers of one script run: the Calamari, script,
 * process, step, machine and action execution ids. It lets a handler refer back to that run when
 * verifying the start of the script. Every value is set once by the constructor and exposed
 * through get-only properties.
 */
using NServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartScript
{
    /// <summary>
    /// It implements IHave interfaces for the process and step identifiers but ICanHave interfaces
    /// for the machine and action ones. Even so, the constructor stores all six the same way,
    /// without null checks.
    /// </summary>
    public class VerifyStartScriptAtMostOnceWasSuccessfulCommand : ICommand, IHaveProcessExecutionId, IHaveStepExecutionId, ICanHaveMachineExecutionId,
        ICanHaveActionExecutionId
    {
        public VerifyStartScriptAtMostOnceWasSuccessfulCommand(
            CalamariExecutionId calamariExecutionId,
            ScriptExecutionId scriptExecutionId,
            ProcessExecutionId processExecutionId,
            StepExecutionId stepExecutionId,
            MachineExecutionId machineExecutionId,
            ActionExecutionId actionExecutionId)
        {
            CalamariExecutionId = calamariExecutionId;
            ScriptExecutionId = scriptExecutionId;
            ProcessExecutionId = processExecutionId;
            ActionExecutionId = actionExecutionId;
            StepExecutionId = stepExecutionId;
            MachineExecutionId = machineExecutionId;
        }
        public CalamariExecutionId CalamariExecutionId { get; }
        public ScriptExecutionId ScriptExecutionId { get; }
        public ProcessExecutionId ProcessExecutionId { get; }
        public ActionExecutionId ActionExecutionId { get; }
        public StepExecutionId StepExecutionId { get; }
        public MachineExecutionId MachineExecutionId { get; }
    }
}
