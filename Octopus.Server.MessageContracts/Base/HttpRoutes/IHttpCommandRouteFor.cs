namespace Octopus.Server.MessageContracts.Base.HttpRoutes;

/// <summary>
/// Binds an HTTP route to a command: the body is read as TCommand, sent through the mediator, and
/// its TResponse written back. The route is the const string marked [HttpRouteTemplate].
/// </summary>
public interface IHttpCommandRouteFor<TCommand, TResponse>
{
    HttpMethod HttpMethod { get; }
}
