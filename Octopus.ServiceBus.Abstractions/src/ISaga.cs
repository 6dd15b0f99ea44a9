/*
 * Contract for a type that exposes NServiceBus messages read-only and can clear them.
 */
using System.Collections.Generic;
using NServiceBus;

namespace Octopus.ServiceBus.Abstractions;

public interface ISaga
{
    IReadOnlyCollection<IMessage> Messages { get; }

    void ClearMessages();
}
