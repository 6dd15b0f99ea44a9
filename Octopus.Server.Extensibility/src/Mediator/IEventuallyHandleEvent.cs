using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.Extensibility.Mediator
{
    /// <summary>
    /// Handles an event delivered through the message bus, some time after it was published.
    /// </summary>
    public interface IEventuallyHandleEvent<in TEvent> where TEvent : IEvent
    {
        Task Handle(TEvent @event, CancellationToken cancellationToken);
    }
}
