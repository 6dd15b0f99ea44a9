using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api
{
    /// <summary>
    /// The work behind one route that an extension registers; it reads the request and writes the
    /// response.
    /// </summary>
    public interface IAsyncApiAction
    {
        Task ExecuteAsync(HttpContext context);
    }
}
