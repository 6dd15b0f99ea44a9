using System.Security.Cryptography;
using System.Text;
using Octopus.Server.Extensibility.Authentication.HostServices;
using Octopus.Time;

namespace Octopus.Server.Authentication;

/// <summary>
/// A session is a cookie holding the user's id and its expiry, signed with a key that this
/// server makes at start (so a restart ends every session).
/// </summary>
class AuthCookieCreator : IAuthCookieCreator
{
    public const string CookieName = "OctopusIdentificationToken";
    readonly byte[] key = RandomNumberGenerator.GetBytes(32);
    readonly IClock clock;

    public AuthCookieCreator(IClock clock)
    {
        this.clock = clock;
    }

    public IReadOnlyList<AuthCookie> CreateAuthCookies(string userId, TimeSpan sessionTimeout)
    {
        var expires = clock.GetUtcTime().Add(sessionTimeout);
        var payload = $"{userId}|{expires.ToUnixTimeSeconds()}";
        var signature = Convert.ToBase64String(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(payload)));
        return new[] { new AuthCookie(CookieName, $"{payload}|{signature}", expires) };
    }

    /// <summary>
    /// The user of a session cookie that this server signed and that has not expired; else null.
    /// </summary>
    public string? ReadUserId(string cookie)
    {
        var parts = cookie.Split('|');
        if (parts.Length != 3 || !long.TryParse(parts[1], out var expires))
            return null;
        var signature = Convert.ToBase64String(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes($"{parts[0]}|{parts[1]}")));
        var valid = CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(signature), Encoding.ASCII.GetBytes(parts[2]));
        return valid && clock.GetUtcTime().ToUnixTimeSeconds() < expires ? parts[0] : null;
    }
}
