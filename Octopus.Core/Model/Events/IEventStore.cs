/*
 * Records audit events from a builder, in asynchronous and blocking forms.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Core.Model.Events
{
    /// <summary>
    /// Records audit events.
    /// </summary>
    public interface IEventStore
    {
        Task StoreAsync(EventBuilder eventBuilder, CancellationToken cancellationToken);
        void Store(EventBuilder eventBuilder);
    }
}
