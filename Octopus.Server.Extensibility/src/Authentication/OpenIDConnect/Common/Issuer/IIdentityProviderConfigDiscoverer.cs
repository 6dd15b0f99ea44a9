/*
 * Resolves an issuer address into the endpoints its discovery document publishes; the call is
 * asynchronous and can be cancelled.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Issuer
{
    public interface IIdentityProviderConfigDiscoverer
    {
        Task<IssuerConfiguration> GetConfigurationAsync(string issuer, CancellationToken cancellationToken);
    }
}
