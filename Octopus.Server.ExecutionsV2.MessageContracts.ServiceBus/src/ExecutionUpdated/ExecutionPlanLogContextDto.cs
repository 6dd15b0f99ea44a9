/*
 * Wraps the per-step log contexts of an execution plan; the list reference is stored as given.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.ExecutionUpdated;

public class ExecutionPlanLogContextDto
{

    public ExecutionPlanLogContextDto(List<StepLogContextDto> steps)
    {
        Steps = steps;
    }

    public List<StepLogContextDto> Steps { get; }
}
