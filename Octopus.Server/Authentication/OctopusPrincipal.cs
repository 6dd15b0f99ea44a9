using System.Security.Claims;
using Octopus.Server.Extensibility.Authentication.HostServices;

namespace Octopus.Server.Authentication;

/// <summary>
/// The signed-in user of a request: set on the request by <see cref="Use"/> from its session cookie.
/// </summary>
class OctopusPrincipal : ClaimsPrincipal, IOctopusPrincipal
{
    OctopusPrincipal(string id) : base(new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, id) }, AuthCookieCreator.CookieName))
    {
        Id = id;
    }

    public string Id { get; }

    public static void Use(WebApplication app)
    {
        var cookies = app.Services.GetRequiredService<AuthCookieCreator>();
        app.Use((context, next) =>
        {
            if (context.Request.Cookies.TryGetValue(AuthCookieCreator.CookieName, out var cookie) && cookies.ReadUserId(cookie) is { } userId)
                context.User = new OctopusPrincipal(userId);
            return next(context);
        });
    }
}
