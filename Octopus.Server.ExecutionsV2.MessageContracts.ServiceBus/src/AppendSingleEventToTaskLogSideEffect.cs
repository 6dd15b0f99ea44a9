/*
 * Command and side effect carrying exactly one LogEventDto to append to a task log; LogEvent has a
 * public setter.
 */
using NServiceBus;
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus;

public class AppendSingleEventToTaskLogSideEffect : ISideEffect, ICommand
{
  public AppendSingleEventToTaskLogSideEffect(LogEventDto logEvent)
  {
    LogEvent = logEvent;
  }

  public LogEventDto LogEvent { get; set; }
}
