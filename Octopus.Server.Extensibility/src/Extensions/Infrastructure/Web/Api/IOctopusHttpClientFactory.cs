using System.Net.Http;

namespace Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api
{
    /// <summary>
    /// Creates the HTTP clients extensions use to call outside services.
    /// </summary>
    public interface IOctopusHttpClientFactory
    {
        HttpClient CreateClient();
    }
}
