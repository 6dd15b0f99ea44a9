using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Server.Extensibility.Mediator
{
    /// <summary>Handles one type of command; the mediator sends each such command here.</summary>
    public interface IHandleCommand<in TCommand, TResponse>
    {
        Task<TResponse> Handle(TCommand command, CancellationToken cancellationToken);
    }
}
