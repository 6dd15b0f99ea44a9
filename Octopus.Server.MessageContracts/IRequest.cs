namespace Octopus.Server.MessageContracts;

/// <summary>A request (no change of state) that the mediator sends to its one handler, which answers with a TResponse.</summary>
public interface IRequest<TRequest, TResponse> where TRequest : IRequest<TRequest, TResponse>
{
}
