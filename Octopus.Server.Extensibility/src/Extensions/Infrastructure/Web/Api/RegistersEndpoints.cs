using System.Collections.Generic;

namespace Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api
{
    /// <summary>
    /// An extension's routes: the server finds the subclasses in a plug-in's assembly and serves
    /// each route they add, resolving the action from the container per request.
    /// </summary>
    public abstract class RegistersEndpoints
    {
        readonly List<EndpointRegistration> registrations = new();

        public IReadOnlyList<EndpointRegistration> Registrations => registrations;

        protected void Add<TAction>(string method, string path, RouteCategory category, IEndpointInvocation invocation, string? feature = null)
            where TAction : IAsyncApiAction
        {
            registrations.Add(new EndpointRegistration(method, path, typeof(TAction), category, invocation, feature));
        }
    }
}
