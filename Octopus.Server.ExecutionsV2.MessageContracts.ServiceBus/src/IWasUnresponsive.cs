/*
 * Exposes two NodaTime Duration values: a timeout and an overdue amount.
 */
using NodaTime;
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    public interface IWasUnresponsive
    {
        Duration TimeoutDuration { get; }
        Duration OverdueDuration { get; }
    }
}
