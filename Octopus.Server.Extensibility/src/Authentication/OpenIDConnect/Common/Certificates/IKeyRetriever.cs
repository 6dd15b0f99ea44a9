using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Issuer;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Certificates
{
    public interface IKeyRetriever
    {
        /// <summary>
        /// The provider's signing keys; kept after the first read unless a refresh is asked for
        /// (the provider may have rolled its keys).
        /// </summary>
        Task<IReadOnlyList<SecurityKey>> GetKeysAsync(IssuerConfiguration issuerConfiguration, bool forceRefresh, CancellationToken cancellationToken);
    }
}
