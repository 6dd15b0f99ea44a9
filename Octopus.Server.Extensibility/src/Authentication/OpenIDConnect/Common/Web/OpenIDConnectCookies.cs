using System;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Web
{
    /// <summary>
    /// The browser cookies that tie a provider's answer to the sign-in this server started: the
    /// state, the nonce and the PKCE code verifier.
    /// </summary>
    public static class OpenIDConnectCookies
    {
        public const string State = "Octopus-Oidc-State";
        public const string Nonce = "Octopus-Oidc-Nonce";
        public const string CodeVerifier = "Octopus-Oidc-CodeVerifier";

        public static string NewRandomValue() => Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32));

        public static string CodeChallengeFor(string codeVerifier) => Base64UrlEncoder.Encode(SHA256.HashData(System.Text.Encoding.ASCII.GetBytes(codeVerifier)));

        public static string ServerBaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}";

        public static void Set(HttpContext context, string name, string value, DateTimeOffset? expires = null)
        {
            // A provider that posts its answer back comes from another site: the browser only
            // sends the cookie with it when it is SameSite=None, which needs HTTPS.
            context.Response.Cookies.Append(name, value, new CookieOptions
            {
                HttpOnly = true,
                Path = "/",
                Secure = context.Request.IsHttps,
                SameSite = context.Request.IsHttps ? SameSiteMode.None : SameSiteMode.Lax,
                Expires = expires
            });
        }

        public static void Clear(HttpContext context)
        {
            context.Response.Cookies.Delete(State);
            context.Response.Cookies.Delete(Nonce);
            context.Response.Cookies.Delete(CodeVerifier);
        }
    }
}
