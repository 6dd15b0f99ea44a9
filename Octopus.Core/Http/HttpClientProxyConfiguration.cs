using System;

namespace Octopus.Core.Http
{
    /// <summary>
    /// The proxy outgoing HTTP calls go through: the system's default proxy, a given one, or none.
    /// </summary>
    public class HttpClientProxyConfiguration
    {
        public bool UseDefaultProxy { get; set; } = true;
        public Uri? ProxyAddress { get; set; }
    }
}
