/*
 * Checks how side effects reach the bus. NServiceBusDispatcher.SendCommand unwraps a
 * DelayedSideEffect and sends its inner command with a transport delivery delay, while a plain
 * side effect goes without a delay. A negative delay is refused when the wrapper is built.
 * ProcessAfterDelay sends at once and carries the due time and a per-message id in headers instead
 * of setting a delivery delay.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NServiceBus;
using NServiceBus.Testing;
using Octopus.ServiceBus.Abstractions;
using Octopus.ServiceBus.Abstractions.Exceptions;
using Xunit;

namespace Octopus.Tests;

public class Part021ServiceBusAbstractionsTests
{
    /// <summary>
    /// An empty type that gives the tests a concrete ISideEffect to send.
    /// </summary>
    class SideEffect : ISideEffect;

    class RecordingSender : ICommandSender
    {
        /// <summary>
        /// Entries are appended in call order, so index 0 is the first send and index 1 the second.
        /// </summary>
        public readonly List<(ICommand Command, SendOptions Options)> Sent = new();

        public Task Send(ICommand command, SendOptions options, CancellationToken cancellationToken)
        {
            Sent.Add((command, options));
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task ADelayedSideEffectIsSentAsItsInnerCommandWithTransportDelay()
    {
        var sender = new RecordingSender();
        var inner = new SideEffect();

        // The second argument is null! in both calls. The assertions look only at what reaches the
        // recording sender.
        await NServiceBusDispatcher.SendCommand(new DelayedSideEffect(inner, TimeSpan.FromMinutes(5)), null!, sender, CancellationToken.None);
        await NServiceBusDispatcher.SendCommand(inner, null!, sender, CancellationToken.None);

        Assert.Same(inner, sender.Sent[0].Command);
        // The 5-minute wrapper comes back as exactly 5 minutes of delivery delay on the options of
        // the first send.
        Assert.Equal(TimeSpan.FromMinutes(5), sender.Sent[0].Options.GetDeliveryDelay());
        Assert.Same(inner, sender.Sent[1].Command);
        Assert.Null(sender.Sent[1].Options.GetDeliveryDelay());
    }

    [Fact]
    public void ANegativeDelayIsRefused()
    {
        Assert.Throws<ServiceBusDomainException>(() => new DelayedSideEffect(new SideEffect(), TimeSpan.FromSeconds(-1)));
    }

    [Fact]
    public async Task ProcessAfterDelaySendsNowWithTheDueTimeInItsHeaders()
    {
        // The testable context records sent messages with their options instead of sending them.
        var context = new TestableMessageProcessingContext();
        var before = DateTime.UtcNow;

        await context.ProcessAfterDelay(new SideEffect(), TimeSpan.FromMinutes(10));
        await context.ProcessAfterDelay(new SideEffect(), TimeSpan.FromMinutes(10));

        var headers = context.SentMessages[0].Options.GetHeaders();
        // RoundtripKind keeps the kind written into the header, so the parsed time can be compared
        // with DateTime.UtcNow bounds. The range runs from ten minutes after the start of the test
        // to ten minutes after the check.
        var due = DateTime.Parse(headers[DelayedProcessingHeaders.ProcessAtOrAfter], null, System.Globalization.DateTimeStyles.RoundtripKind);
        Assert.InRange(due, before.AddMinutes(10), DateTime.UtcNow.AddMinutes(10));
        Assert.Null(context.SentMessages[0].Options.GetDeliveryDelay());
        // Two sends with the same delay carry different DelayedMessageId headers.
        Assert.NotEqual(headers[DelayedProcessingHeaders.DelayedMessageId], context.SentMessages[1].Options.GetHeaders()[DelayedProcessingHeaders.DelayedMessageId]);
    }
}
