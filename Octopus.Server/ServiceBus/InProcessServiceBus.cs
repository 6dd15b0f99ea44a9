using System.Collections.Concurrent;
using Autofac;
using NServiceBus;
using Octopus.Core.ExecutionsV2.Infrastructure;
using Octopus.Core.Infrastructure.ServiceBus;
using Octopus.Core.Persistence.Database;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.Mediator;

namespace Octopus.Server.ServiceBus;

/// <summary>
/// The bus, in process: a message sent or published is queued, then handed to every handler of its
/// type (<see cref="IHandleMessages{T}"/>, and <see cref="IEventuallyHandleEvent{TEvent}"/> for an event) in the container, one message at a time, each in its own
/// unit of work whose database context is saved once its handlers end. The queue is worked through
/// every <c>Octopus:ServiceBus:IntervalMilliseconds</c> (100); a message whose handler fails is logged
/// and dropped.
/// </summary>
public class InProcessServiceBus(ILifetimeScope rootScope, ISystemLog systemLog, IConfiguration configuration) : BackgroundService, ICoreServiceBus
{
    readonly TimeSpan Interval = TimeSpan.FromMilliseconds(configuration.GetValue("Octopus:ServiceBus:IntervalMilliseconds", 100));
    readonly ConcurrentQueue<(object Message, Dictionary<string, string> Headers)> queue = new();
    long sequenceNumber;

    public Task Send(ICommand command, CancellationToken cancellationToken)
    {
        Enqueue(command);
        return Task.CompletedTask;
    }

    public void Enqueue(object message)
        => queue.Enqueue((message, new Dictionary<string, string>
        {
            [Headers.MessageId] = Guid.NewGuid().ToString(),
            [HeaderKeys.SequenceNumber] = Interlocked.Increment(ref sequenceNumber).ToString()
        }));

    /// <summary>Hands the next queued message to its handlers; false when none is queued.</summary>
    public async Task<bool> DispatchNext(CancellationToken cancellationToken)
    {
        if (!queue.TryDequeue(out var next))
            return false;

        await using var scope = rootScope.BeginLifetimeScope(OctopusDbContextProvider.UnitOfWorkTag);
        var handlerType = typeof(IHandleMessages<>).MakeGenericType(next.Message.GetType());
        var handle = handlerType.GetMethod(nameof(IHandleMessages<object>.Handle))!;
        var context = new InProcessMessageHandlerContext(this, next.Headers, cancellationToken);
        try
        {
            foreach (var handler in (IEnumerable<object>)scope.Resolve(typeof(IEnumerable<>).MakeGenericType(handlerType)))
                await (Task)handle.Invoke(handler, [next.Message, context])!;
            if (next.Message is Octopus.Server.MessageContracts.IEvent)
            {
                var eventHandlerType = typeof(IEventuallyHandleEvent<>).MakeGenericType(next.Message.GetType());
                var handleEvent = eventHandlerType.GetMethod(nameof(IEventuallyHandleEvent<Octopus.Server.MessageContracts.IEvent>.Handle))!;
                foreach (var handler in (IEnumerable<object>)scope.Resolve(typeof(IEnumerable<>).MakeGenericType(eventHandlerType)))
                    await (Task)handleEvent.Invoke(handler, [next.Message, cancellationToken])!;
            }
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            systemLog.Error(ex, $"A handler of {next.Message.GetType().Name} failed; the message is dropped");
            return true;
        }
        await scope.Resolve<OctopusDbContextProvider>().SaveChangesAsync(cancellationToken);
        return true;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            await Task.Delay(Interval, stoppingToken);
            try
            {
                while (await DispatchNext(stoppingToken))
                {
                }
            }
            catch (Exception ex) when (!stoppingToken.IsCancellationRequested)
            {
                systemLog.Error(ex, "A bus message's handler failed");
            }
        }
    }
}
