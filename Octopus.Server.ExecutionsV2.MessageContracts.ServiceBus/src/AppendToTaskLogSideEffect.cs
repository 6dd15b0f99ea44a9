/*
 * Batch form of the task log append: the list starts empty rather than null, and DataBusProperty
 * sends it through the NServiceBus data bus instead of inline in the message.
 */
using System.Collections.Generic;
using System.Diagnostics;
using NServiceBus;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

[DebuggerDisplay("Count: {LogEvents.Count}")]
public class AppendToTaskLogSideEffect : ISideEffect, ICommand
{
  [DataBusProperty]
  public IList<LogEventDto> LogEvents { get; set; } = new List<LogEventDto>();
}
