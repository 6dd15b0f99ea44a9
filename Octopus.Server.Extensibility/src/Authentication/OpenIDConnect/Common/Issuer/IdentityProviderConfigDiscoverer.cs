/*
 * Fetches each issuer's discovery document and caches it, keyed by the issuer string without
 * regard to case, then extracts the four endpoints the sign-in flow needs.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Issuer
{
    /// <summary>
    /// Reads the provider's discovery document ("/.well-known/openid-configuration" under the
    /// issuer) once per issuer and keeps it; one instance serves every request.
    /// </summary>
    public class IdentityProviderConfigDiscoverer : IIdentityProviderConfigDiscoverer
    {
        static readonly HttpClient HttpClient = new();
        readonly ConcurrentDictionary<string, IssuerConfiguration> configurations = new(StringComparer.OrdinalIgnoreCase);

        public async Task<IssuerConfiguration> GetConfigurationAsync(string issuer, CancellationToken cancellationToken)
        {
            // A cached issuer returns without any network call; the key is the string as given, so
            // "x" and "x/" are cached separately although both fetch the same address.
            if (configurations.TryGetValue(issuer, out var known))
                return known;

            var json = await HttpClient.GetStringAsync($"{issuer.TrimEnd('/')}/.well-known/openid-configuration", cancellationToken);
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;
            // GetProperty throws if any of the four members is missing, so an incomplete document
            // fails the whole call and nothing is cached.
            var configuration = new IssuerConfiguration(
                root.GetProperty("issuer").GetString()!,
                root.GetProperty("authorization_endpoint").GetString()!,
                root.GetProperty("token_endpoint").GetString()!,
                root.GetProperty("jwks_uri").GetString()!);
            // GetOrAdd keeps whichever result was stored first when two requests race, so every
            // caller ends up with one instance per issuer.
            return configurations.GetOrAdd(issuer, configuration);
        }
    }
}
