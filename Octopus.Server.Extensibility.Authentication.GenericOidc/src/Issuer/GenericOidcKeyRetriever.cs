/*
 * Uses the shared key retriever as it is, passing it the key JSON parser, under this provider's
 * own interface.
 */
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Certificates;

namespace Octopus.Server.Extensibility.Authentication.GenericOidc.Issuer
{
    class GenericOidcKeyRetriever : KeyRetriever, IGenericOidcKeyRetriever
    {
        public GenericOidcKeyRetriever(IKeyJsonParser keyParser) : base(keyParser)
        {
        }
    }
}
