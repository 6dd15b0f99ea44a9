/*
 * Fetches a provider's JSON Web Key Set over HTTP and keeps the parsed keys per jwks URI, so later
 * calls reuse them until a caller asks for a refresh. One static HttpClient serves all instances,
 * and the injected parser turns the downloaded text into keys.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Issuer;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Certificates
{
    /// <summary>
    /// Reads the key set at the provider's jwks_uri.
    /// </summary>
    public abstract class KeyRetriever : IKeyRetriever
    {
        static readonly HttpClient HttpClient = new();
        readonly IKeyJsonParser keyParser;
        readonly ConcurrentDictionary<string, IReadOnlyList<SecurityKey>> keysByUri = new();

        protected KeyRetriever(IKeyJsonParser keyParser)
        {
            this.keyParser = keyParser;
        }

        public async Task<IReadOnlyList<SecurityKey>> GetKeysAsync(IssuerConfiguration issuerConfiguration, bool forceRefresh, CancellationToken cancellationToken)
        {
            if (!forceRefresh && keysByUri.TryGetValue(issuerConfiguration.JwksUri, out var known))
                return known;

            var json = await HttpClient.GetStringAsync(issuerConfiguration.JwksUri, cancellationToken);
            var keys = keyParser.Parse(json);
            // The indexer overwrites rather than adds, so a forced refresh replaces the stale
            // keys; when two callers fetch at once, the last write stays.
            keysByUri[issuerConfiguration.JwksUri] = keys;
            return keys;
        }
    }
}
