/*
 * Defines two enums: one for a step's run condition and one for how the step starts relative to
 * the previous step.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public enum ExecutionStepCondition
    {
        Success,
        Failure,
        Always,
        Variable,
    }
    
    public enum ExecutionStepStartTrigger
    {
        StartAfterPrevious,
        StartWithPrevious
    }
}
