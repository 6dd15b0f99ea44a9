/*
 * Side effect recording a timed operation's name, outcome and duration in milliseconds, all as
 * optional strings.
 */
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    public class LogCalamariTimedOperationSideEffect : ISideEffect
    {
        public string? OperationId { get; set; }
        public string? OperationName { get; set; }
        public string? Outcome { get; set; }
        public string? DurationMilliseconds { get; set; }
    }
}
