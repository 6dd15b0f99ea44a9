using System.Text.Json;
using Microsoft.IdentityModel.Tokens;

namespace Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Web
{
    /// <summary>
    /// What the "state" parameter carries through the provider and back: a one-off id (so that
    /// it can be matched against the browser's cookie) and where to go after sign-in.
    /// </summary>
    public class LoginState
    {
        public string Id { get; set; } = string.Empty;
        public string? RedirectAfterLoginTo { get; set; }

        public string Encode() => Base64UrlEncoder.Encode(JsonSerializer.Serialize(this));

        public static LoginState Decode(string state) => JsonSerializer.Deserialize<LoginState>(Base64UrlEncoder.Decode(state)) ?? new LoginState();
    }
}
