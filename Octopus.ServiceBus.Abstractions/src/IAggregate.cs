/*
 * An aggregate exposes the messages it has collected and can clear them.
 */
using NServiceBus;

namespace Octopus.ServiceBus.Abstractions;

public interface IAggregate
{
    IReadOnlyCollection<IMessage> Messages { get; }

    void ClearMessages();
}
