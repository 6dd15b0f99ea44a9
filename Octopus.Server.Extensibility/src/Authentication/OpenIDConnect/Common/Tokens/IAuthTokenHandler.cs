using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Tokens
{
    public interface IAuthTokenHandler
    {
        /// <summary>
        /// Checks an ID token (signature, issuer, audience, lifetime and the nonce this sign-in
        /// sent) and reads the principal from it.
        /// </summary>
        Task<ClaimsPrincipleContainer> GetPrincipalAsync(string? idToken, string? expectedNonce, CancellationToken cancellationToken);
    }
}
