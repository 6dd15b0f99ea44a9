namespace Octopus.Server.MessageContracts;

/// <summary>A command that the mediator sends to its one handler, which answers with a TResponse.</summary>
public interface ICommand<TCommand, TResponse> where TCommand : ICommand<TCommand, TResponse>
{
}
