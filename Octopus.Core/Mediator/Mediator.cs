using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Octopus.Core.Spaces;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts;

namespace Octopus.Core.Mediator;

/// <summary>
/// Sends each command or request, in process, to the one handler registered for its type in the
/// container, and fails clearly where there is none. A space-scoped message is handled within its
/// space (<see cref="MessageSpace"/>).
/// </summary>
public class Mediator : IMediator
{
    readonly ILifetimeScope scope;

    public Mediator(ILifetimeScope scope)
    {
        this.scope = scope;
    }

    public Task<TResponse> Do<TCommand, TResponse>(ICommand<TCommand, TResponse> command, CancellationToken cancellationToken)
        where TCommand : ICommand<TCommand, TResponse>
        => MessageSpace.Within(command, () => Handler<IHandleCommand<TCommand, TResponse>>("command", typeof(TCommand)).Handle((TCommand)command, cancellationToken));

    public Task<TResponse> Request<TRequest, TResponse>(IRequest<TRequest, TResponse> request, CancellationToken cancellationToken)
        where TRequest : IRequest<TRequest, TResponse>
        => MessageSpace.Within(request, () => Handler<IHandleRequest<TRequest, TResponse>>("request", typeof(TRequest)).Handle((TRequest)request, cancellationToken));

    THandler Handler<THandler>(string kind, Type messageType) where THandler : class
        => scope.ResolveOptional<THandler>()
           ?? throw new InvalidOperationException($"No handler is registered for the {kind} {messageType.FullName}.");
}
