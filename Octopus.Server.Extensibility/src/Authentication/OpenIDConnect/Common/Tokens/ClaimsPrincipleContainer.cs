using System;
using System.Collections.Generic;
using System.Security.Claims;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Tokens
{
    /// <summary>
    /// The outcome of reading a token: the signed-in principal with its external groups, or why
    /// the token was refused.
    /// </summary>
    public class ClaimsPrincipleContainer
    {
        public ClaimsPrincipleContainer(ClaimsPrincipal principal, IReadOnlyCollection<string> externalGroupIds)
        {
            Principal = principal;
            ExternalGroupIds = externalGroupIds;
        }

        public ClaimsPrincipleContainer(string error)
        {
            Error = error;
            ExternalGroupIds = Array.Empty<string>();
        }

        public ClaimsPrincipal? Principal { get; }
        public IReadOnlyCollection<string> ExternalGroupIds { get; }
        public string? Error { get; }
    }
}
