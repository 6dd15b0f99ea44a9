/*
 * An identity-creator interface specific to the generic OpenID Connect provider, with no added
 * members.
 */
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Identities;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc.Identities
{
    public interface IGenericOidcIdentityCreator : IIdentityCreator
    {
    }
}
