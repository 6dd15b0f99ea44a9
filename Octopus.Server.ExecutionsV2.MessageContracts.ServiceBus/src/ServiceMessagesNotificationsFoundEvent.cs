/*
 * Event carrying the context of a task execution together with the service message notification
 * actions found for it. The action list starts empty and is sent through the NServiceBus data bus.
 */
using System.Collections.Generic;
using NServiceBus;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;
using Octopus.Server.MessageContracts;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

[MessageContract]
public class ServiceMessagesNotificationsFoundEvent(
    TaskExecutionContextDto taskExecutionContext)
    : IEvent
{
    public TaskExecutionContextDto TaskExecutionContext { get; } = taskExecutionContext;

    [DataBusProperty]
    public IList<ScriptOutputAction> ServiceMessageNotificationActions { get; set; } = new List<ScriptOutputAction>();
}
