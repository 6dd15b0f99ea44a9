/*
 * A key-retriever interface for the generic OpenID Connect provider, with no added members.
 */
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Certificates;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc.Issuer
{
    public interface IGenericOidcKeyRetriever : IKeyRetriever
    {
    }
}
