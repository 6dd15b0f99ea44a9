/*
 * Event listing published service message actions, with no other context. The list starts empty
 * rather than null and can be replaced through its setter.
 */
using System.Collections.Generic;
using NServiceBus;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

[MessageContract]
public class ServiceMessagesPublishedEvent : IEvent
{
    public IList<ScriptOutputAction> ServiceMessageActions { get; set; } = new List<ScriptOutputAction>();
}
