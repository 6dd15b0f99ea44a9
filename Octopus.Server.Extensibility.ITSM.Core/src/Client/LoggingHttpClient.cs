/*
 * Builds HTTP clients whose handler reports each request and response to an IHttpClientLogger. The
 * factory wraps the logging handler with proxy settings and gzip/deflate decompression. The
 * handler logs the request, sends it through the base handler, then logs the response, on both the
 * async and the sync path.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Octopus.Core.Http;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api;

namespace Octopus.Server.Extensibility.ITSM.Core.Client;

public class LoggingHttpClientFactory : HttpClientFactoryBase, ILoggingHttpClientFactory
{
    /// <summary>
    /// The base class receives a handler-creating delegate, so each handler it builds gets the same
    /// logger and proxy configuration.
    /// </summary>
    public LoggingHttpClientFactory(IHttpClientLogger clientLogger, HttpClientProxyConfiguration config) : base(() =>
        new LoggingHttpHandler(clientLogger)
            .UseProxyConfiguration(config)
            .UseAutomaticDecompression(System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate)
    )
    {
    }
}


public class LoggingHttpHandler: HttpClientHandler
{
    private readonly IHttpClientLogger clientLogger;

    public LoggingHttpHandler(IHttpClientLogger clientLogger)
    {
        this.clientLogger = clientLogger;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
    {
        // The request is logged before sending, so it is recorded even if the send throws; in that
        // case no response is logged.
        clientLogger.LogRequest(request);

        var response = await base.SendAsync(request, cancellationToken);

        // The response is logged before the caller sees it, whatever its status code.
        clientLogger.LogResponse(response);

        return response;
    }

    protected override HttpResponseMessage Send(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
    {
        clientLogger.LogRequest(request);

        var response = base.Send(request, cancellationToken);

        clientLogger.LogResponse(response);

        return response;
    }
}
