/*
 * Abstract base with only a protected constructor, so only subclasses can create instances.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution.ActionCustomProperties;

public abstract class ExecutionActionCustomPropertiesDto
{
    protected ExecutionActionCustomPropertiesDto()
    {
    }
}
