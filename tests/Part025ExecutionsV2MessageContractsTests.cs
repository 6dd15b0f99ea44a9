/*
 * Checks three service bus contract behaviours: V1 script events converted to V2 by each event
 * type's FromV1, the error kinds that count as cancellation, and a script collection keyed by
 * syntax but looked up by shell. Each test builds its inputs inline, shares no state with the
 * others and asserts on the converted or queried values.
 */
using NodaTime;
using Octopus.Common.MessageContracts.ServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Diagnostics;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Tentacle.Contracts;

namespace Octopus.Tests;

#pragma warning disable CS0618 // the V1 events are obsolete: the converters read them
public class Part025ExecutionsV2MessageContractsTests
{
    [Fact]
    public void V1ScriptEventsConvertToV2KeepingTheMachinesApartAndBundlingTheirOutput()
    {
        // One output list and one log list feed all three V1 events, so Assert.Same below can show
        // that each V2 event carries the very same list objects rather than a copy.
        var output = new List<ProcessOutput> { new(DateTimeOffset.UtcNow, "hello") };
        var logs = new List<LogEventDto>();
        // Target and on-behalf-of are distinct machines, so a conversion that swapped or merged
        // them would fail the tuple comparisons.
        var (target, onBehalfOf) = (new MachineId("Machines-1"), new MachineId("Machines-2"));

        // Timestamps of 1, 2 and 3 seconds and exit codes of 3, 0 and -1 differ per event, so each
        // assertion can only pass against its own source event.
        var checkedV1 = new ScriptStatusCheckedServiceBusEvent(new ScriptExecutionId(), new ProcessExecutionId(), new StepExecutionId(), new MachineExecutionId(), new ActionExecutionId(),
            new CalamariExecutionId(), CalamariExecutionPhase.RunScript, ProcessState.Complete, 3, new CorrelationId("ServerTasks-1"), Instant.FromUnixTimeSeconds(1), target, output, "Actions-1", onBehalfOf,
            new CommandContextDto("{}"), logs);
        var startedV1 = new ScriptStartedServiceBusEvent(new ScriptExecutionId(), new ProcessExecutionId(), new StepExecutionId(), new MachineExecutionId(), new ActionExecutionId(),
            new CalamariExecutionId(), CalamariExecutionPhase.Precheck, Instant.FromUnixTimeSeconds(2), target, "Actions-1", onBehalfOf, new CommandContextDto("{}"), ProcessState.Running, 0, output, logs);
        // The cancellation event takes no target machine, so only the on-behalf-of machine is
        // checked for it.
        var cancelV1 = new ScriptCancellationAttemptedServiceBusEvent(new ScriptExecutionId(), new ProcessExecutionId(), new StepExecutionId(), new MachineExecutionId(), new ActionExecutionId(),
            new CalamariExecutionId(), CalamariExecutionPhase.RunScript, Instant.FromUnixTimeSeconds(3), "Actions-1", onBehalfOf, new CommandContextDto("{}"), ProcessState.Complete, -1, output, logs);

        var checkedV2 = ScriptStatusCheckedServiceBusEventV2.FromV1(checkedV1);
        var startedV2 = ScriptStartedServiceBusEventV2.FromV1(startedV1);
        var cancelV2 = ScriptCancellationAttemptedServiceBusEventV2.FromV1(cancelV1);

        Assert.Equal((checkedV1.ScriptExecutionId, target, onBehalfOf, 3, ProcessState.Complete), (checkedV2.ScriptExecutionId, checkedV2.MachineId, checkedV2.DeploymentTargetOnBehalfOf, checkedV2.ExitCode, checkedV2.ProcessState));
        Assert.Same(output, checkedV2.Output.ScriptOutput);
        Assert.Same(logs, checkedV2.TaskLogs);
        Assert.Equal((startedV1.CalamariExecutionId, target, onBehalfOf, ProcessState.Running), (startedV2.CalamariExecutionId, startedV2.MachineId, startedV2.DeploymentTargetOnBehalfOf, startedV2.ProcessState));
        Assert.Same(output, startedV2.Output.ScriptOutput);
        // The cast makes the expected tuple's phase element nullable, matching the type of the V2
        // phase property.
        Assert.Equal((cancelV1.ActionExecutionId, (CalamariExecutionPhase?)CalamariExecutionPhase.RunScript, cancelV1.Timestamp, onBehalfOf, -1), (cancelV2.ActionExecutionId, cancelV2.CalamariExecutionPhase, cancelV2.Timestamp, cancelV2.DeploymentTargetOnBehalfOf, cancelV2.ExitCode));
        Assert.Same(output, cancelV2.Output.ScriptOutput);
        Assert.Same(logs, cancelV2.TaskLogs);
    }

    [Fact]
    public void OnlyTheTwoCancellationErrorKindsCountAsCancellation()
    {
        // Enum.GetValues returns values ordered by their numeric value, so the expected array also
        // fixes that TaskCancelled comes before OperationCanceled.
        var cancellations = Enum.GetValues<KnownExecutionErrorType>().Where(t => t.IsOperationCanceledException());

        Assert.Equal(new[] { KnownExecutionErrorType.TaskCancelled, KnownExecutionErrorType.OperationCanceled }, cancellations);
    }

    [Fact]
    public void AScriptIsFoundByItsShellAndTheCollectionPrintsOnlyWhenItHoldsOne()
    {
        // The collection is built from a script syntax but queried by shell; Bash maps across,
        // while PowerShell has no entry yet.
        var scripts = new ScriptCollection(Octopus.Variables.ScriptSyntax.Bash, "echo hi");

        Assert.True(scripts.TryGetValue(Octopus.Extensibility.Actions.SupportedShell.Bash, out var bash));
        Assert.Equal("echo hi", bash);
        Assert.False(scripts.TryGetValue(Octopus.Extensibility.Actions.SupportedShell.PowerShell, out _));
        Assert.Equal("echo hi", scripts.ToString());
        // An undefined shell value throws NotSupportedException instead of returning false.
        Assert.Throws<NotSupportedException>(() => scripts.TryGetValue((Octopus.Extensibility.Actions.SupportedShell)99, out _));
        scripts.Add(Octopus.Variables.ScriptSyntax.PowerShell, "Write-Host hi");
        // With two scripts ToString has no single text to return and throws, and Assert.Throws
        // matches only that exact Exception type.
        Assert.Throws<Exception>(() => scripts.ToString());
    }
}
