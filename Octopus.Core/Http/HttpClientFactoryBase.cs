using System;
using System.Net.Http;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api;

namespace Octopus.Core.Http
{
    /// <summary>
    /// Creates each client over a new handler from the given factory; the client owns and
    /// disposes its handler.
    /// </summary>
    public abstract class HttpClientFactoryBase : IOctopusHttpClientFactory
    {
        readonly Func<HttpMessageHandler> handlerFactory;

        protected HttpClientFactoryBase(Func<HttpMessageHandler> handlerFactory)
        {
            this.handlerFactory = handlerFactory;
        }

        public HttpClient CreateClient() => new(handlerFactory(), disposeHandler: true);
    }
}
