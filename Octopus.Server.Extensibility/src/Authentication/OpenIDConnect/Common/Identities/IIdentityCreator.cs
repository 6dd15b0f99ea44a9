/*
 * Builds an Identity for a signed-in external user from its email, display name and external id.
 */
using Octopus.Server.Extensibility.Authentication.Resources;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Identities
{
    public interface IIdentityCreator
    {
        Identity Create(string? email, string? displayName, string externalId);
    }
}
