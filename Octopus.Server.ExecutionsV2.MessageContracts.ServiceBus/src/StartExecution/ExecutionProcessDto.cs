/*
 * Pairs an owner identifier with the list of steps of an execution process. The list is kept by
 * reference and exposed as a mutable List, so any change made through Steps or by the caller is
 * shared.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;

public class ExecutionProcessDto
{
    public ExecutionProcessDto(string ownerId, List<ExecutionStepDto> steps)
    {
        OwnerId = ownerId;
        Steps = steps;
    }

    public string OwnerId { get; private set; }
    public List<ExecutionStepDto> Steps { get; private set; }
}
