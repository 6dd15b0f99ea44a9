using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Server.Extensibility.Mediator
{
    /// <summary>Handles one type of request; the mediator sends each such request here.</summary>
    public interface IHandleRequest<in TRequest, TResponse>
    {
        Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken);
    }
}
