using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.MessageContracts;

namespace Octopus.Server.Extensibility.Mediator
{
    /// <summary>
    /// Sends a command or request to the one handler registered for its type and returns the
    /// handler's response.
    /// </summary>
    public interface IMediator
    {
        Task<TResponse> Do<TCommand, TResponse>(ICommand<TCommand, TResponse> command, CancellationToken cancellationToken)
            where TCommand : ICommand<TCommand, TResponse>;

        Task<TResponse> Request<TRequest, TResponse>(IRequest<TRequest, TResponse> request, CancellationToken cancellationToken)
            where TRequest : IRequest<TRequest, TResponse>;
    }
}
