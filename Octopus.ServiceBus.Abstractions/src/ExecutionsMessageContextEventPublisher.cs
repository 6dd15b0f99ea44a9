/*
 * Adapts an NServiceBus pipeline context to IEventPublisher, so events published during message
 * handling go out through that context.
 */
using NServiceBus;

namespace Octopus.ServiceBus.Abstractions;

public class ExecutionsMessageContextEventPublisher : IEventPublisher
{
    private readonly IPipelineContext context;

    public ExecutionsMessageContextEventPublisher(IPipelineContext context)
    {
        this.context = context;
    }

    public async Task Publish(IEvent fact, PublishOptions options, CancellationToken cancellationToken)
    {
        await context.Publish(fact, options);
    }
}
