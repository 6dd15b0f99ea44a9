using Microsoft.AspNetCore.Http;

namespace Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api
{
    /// <summary>
    /// Decides whether a request may reach a route's action; when it may not, the route answers
    /// as if it were not there.
    /// </summary>
    public interface IEndpointInvocation
    {
        bool CanInvoke(HttpContext context);
    }
}
