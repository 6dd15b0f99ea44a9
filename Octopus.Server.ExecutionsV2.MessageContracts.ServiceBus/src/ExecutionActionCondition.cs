/*
 * Action run conditions, with explicit values that fix Success at 0 and Variable at 1.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public enum ExecutionActionCondition
    {
        Success = 0,
        Variable = 1
    }
}
