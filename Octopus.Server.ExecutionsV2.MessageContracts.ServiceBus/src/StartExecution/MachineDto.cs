/*
 * Abstract base for a machine sent with a start-execution message; WorkerDto is one concrete kind.
 * It pairs the machine's identity, with its id, name and slug, with an EndpointDto, which can be
 * any endpoint subclass, plus flags, version, health, policy and platform details, and a precheck
 * result. Most properties are get-only, so they are fixed once the constructor runs.
 * OperatingSystem and Architecture keep private setters.
 */
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution.Endpoints;
using Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Versioning.Semver;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;

public abstract class MachineDto
{
    protected MachineDto(
        MachineId machineId,
        string name,
        EndpointDto endpointDto,
        bool isInProcess,
        bool isDisabled,
        SemanticVersion version,
        ExecutionsMachineStatus? healthStatus,
        DateTimeOffset? healthLastChecked,
        ExecutionsMachinePolicyId machinePolicyId,
        string slug,
        bool? isRunningInContainer,
        string operatingSystem,
        string architecture,
        MachinePrecheckDto precheck)
    {
        MachineId = machineId;
        Name = name;
        EndpointDto = endpointDto;
        IsInProcess = isInProcess;
        IsDisabled = isDisabled;
        Version = version;
        // Health status, last health check time and the container flag are nullable, so consumers
        // must allow for "not known" as well as the real values.
        HealthStatus = healthStatus;
        HealthLastChecked = healthLastChecked;
        MachinePolicyId = machinePolicyId;
        Slug = slug;
        IsRunningInContainer = isRunningInContainer;
        // Precheck carries its own Architecture too; the two values come from separate arguments
        // and nothing here checks that they agree.
        OperatingSystem = operatingSystem;
        Architecture = architecture;
        Precheck = precheck;
    }

    public MachineId MachineId { get; }
    public string Name { get; }
    public EndpointDto EndpointDto { get; }
    public bool IsInProcess { get; }
    public bool IsDisabled { get; }
    public SemanticVersion Version { get; }
    public ExecutionsMachineStatus? HealthStatus { get; }
    public DateTimeOffset? HealthLastChecked { get; }
    public ExecutionsMachinePolicyId MachinePolicyId { get; }
    public string Slug { get; }
    public bool? IsRunningInContainer { get; }
    public string OperatingSystem { get; private set; }
    public string Architecture { get; private set; }
    public MachinePrecheckDto Precheck { get; }
}
