/*
 * Whether unavailable machines are skipped; None is value 0 and therefore the default.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public enum SkipMachineBehavior
    {
        None,
        SkipUnavailableMachines
    }
}
