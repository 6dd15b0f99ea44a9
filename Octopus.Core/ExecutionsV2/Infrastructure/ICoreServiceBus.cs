using System.Threading;
using System.Threading.Tasks;
using NServiceBus;

namespace Octopus.Core.ExecutionsV2.Infrastructure
{
    /// <summary>Sends commands on the core's bus.</summary>
    public interface ICoreServiceBus
    {
        Task Send(ICommand command, CancellationToken cancellationToken);
    }
}
