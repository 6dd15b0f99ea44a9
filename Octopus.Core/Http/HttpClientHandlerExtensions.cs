/*
 * Fluent setters that change an HttpClientHandler in place and return that same handler, so calls
 * can be chained before a client is built.
 */
using System.Net;
using System.Net.Http;

namespace Octopus.Core.Http
{
    public static class HttpClientHandlerExtensions
    {
        public static HttpClientHandler UseProxyConfiguration(this HttpClientHandler handler, HttpClientProxyConfiguration configuration)
        {
            // A given address always wins and turns the proxy on, whatever UseDefaultProxy says;
            // without one, UseProxy simply follows that flag and Proxy is left untouched.
            if (configuration.ProxyAddress is not null)
            {
                handler.Proxy = new WebProxy(configuration.ProxyAddress);
                handler.UseProxy = true;
            }
            else
            {
                handler.UseProxy = configuration.UseDefaultProxy;
            }

            return handler;
        }

        public static HttpClientHandler UseAutomaticDecompression(this HttpClientHandler handler, DecompressionMethods methods)
        {
            handler.AutomaticDecompression = methods;
            return handler;
        }
    }
}
