/*
 * Event raised with the machine and the instant a transient error was detected; both values are
 * set once and read-only.
 */
using NodaTime;
using NServiceBus;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Machines;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

[MessageContract]
public class TransientErrorDetectedServiceBusEvent(MachineId machineId, Instant timestamp) : IEvent
{
    public MachineId MachineId { get; } = machineId;

    public Instant Timestamp { get; } = timestamp;
}
