/*
 * Turns a JSON Web Key Set document into a list of the signing keys it holds, using the
 * identity-model library's key set parser.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.IdentityModel.Tokens;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Certificates
{
    public class DefaultKeyJsonParser : IKeyJsonParser
    {
        public IReadOnlyList<SecurityKey> Parse(string json) => new JsonWebKeySet(json).GetSigningKeys().ToList();
    }
}
