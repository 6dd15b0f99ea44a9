/*
 * Gives the handlers of one queued message, run by InProcessServiceBus.DispatchNext, the context
 * they call back into. Sending and publishing both put the message straight onto the same bus
 * queue, where it is handled after the current one. Every other way of replying to or rerouting a
 * message throws NotSupportedException.
 */
using NServiceBus;
using NServiceBus.Extensibility;
using NServiceBus.Persistence;

namespace Octopus.Server.ServiceBus;

/// <summary>
/// The context of one message handed on by <see cref="InProcessServiceBus"/>: what its handlers send
/// or publish goes back on the bus's queue.
/// </summary>
class InProcessMessageHandlerContext : IMessageHandlerContext
{
    readonly InProcessServiceBus bus;

    public InProcessMessageHandlerContext(InProcessServiceBus bus, Dictionary<string, string> headers, CancellationToken cancellationToken)
    {
        this.bus = bus;
        MessageHeaders = headers;
        // The bus's Enqueue always writes this header, so the lookup finds it; headers without it
        // make the constructor throw KeyNotFoundException.
        MessageId = headers[Headers.MessageId];
        // Kept in the context bag so that code holding only the context can reach the dispatch's
        // cancellation token.
        Extensions.Set(cancellationToken);
    }

    public ContextBag Extensions { get; } = new();
    public string MessageId { get; }
    public string? ReplyToAddress => null;
    public IReadOnlyDictionary<string, string> MessageHeaders { get; }
    public SynchronizedStorageSession? SynchronizedStorageSession => null;

    public Task Send(object message, SendOptions options)
    {
        // Options are ignored and the message is queued at once, so it stays queued even if a
        // later handler of the current message fails and its changes are never saved.
        bus.Enqueue(message);
        return Task.CompletedTask;
    }

    public Task Send<T>(Action<T> messageConstructor, SendOptions options) => throw new NotSupportedException("Messages are sent as objects");

    public Task Publish(object message, PublishOptions options)
    {
        bus.Enqueue(message);
        return Task.CompletedTask;
    }

    public Task Publish<T>(Action<T> messageConstructor, PublishOptions publishOptions) => throw new NotSupportedException("Messages are published as objects");

    public Task Reply(object message, ReplyOptions options) => throw new NotSupportedException("No message here is a request");

    public Task Reply<T>(Action<T> messageConstructor, ReplyOptions options) => throw new NotSupportedException("No message here is a request");

    public Task ForwardCurrentMessageTo(string destination) => throw new NotSupportedException("There is one endpoint, in process");

    public Task HandleCurrentMessageLater() => throw new NotSupportedException("Messages are handled once");

    public void DoNotContinueDispatchingCurrentMessageToHandlers() => throw new NotSupportedException("Messages are handed to all their handlers");
}
