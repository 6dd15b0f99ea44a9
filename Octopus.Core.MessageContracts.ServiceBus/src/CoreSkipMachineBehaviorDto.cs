/*
 * Machine-skip setting; None is 0, so it is the default.
 */
namespace Octopus.Core.MessageContracts.ServiceBus
{
    public enum CoreSkipMachineBehaviorDto
    {
        None = 0,
        SkipUnavailableMachines = 1
    }
}
