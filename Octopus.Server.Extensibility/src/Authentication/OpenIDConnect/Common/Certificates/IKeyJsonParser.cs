using System.Collections.Generic;
using Microsoft.IdentityModel.Tokens;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Certificates
{
    public interface IKeyJsonParser
    {
        /// <summary>
        /// The signing keys of a JSON Web Key Set document.
        /// </summary>
        IReadOnlyList<SecurityKey> Parse(string json);
    }
}
