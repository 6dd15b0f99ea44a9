/*
 * NServiceBus event announcing that a deprecated feature was used, carrying only a string id for
 * that usage, stored unchanged.
 */
using NServiceBus;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus
{
    [MessageContract]
    public class DeprecationUsedServiceBusEvent : IEvent
    {
        public DeprecationUsedServiceBusEvent(string deprecationUsageId)
        {
            DeprecationUsageId = deprecationUsageId;
        }

        public string DeprecationUsageId { get; }
    }
}
