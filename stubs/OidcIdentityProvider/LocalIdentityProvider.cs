// Stand-in for an outside OpenID Connect identity provider (none can be had here). It serves, on
// 127.0.0.1: discovery (/.well-known/openid-configuration), its key set (/jwks), an authorization
// endpoint (/authorize) and a token endpoint (/token). It has no sign-in page: the user that signs
// in is the one named by the "login_hint" parameter. It signs the ID tokens it issues with its own
// RSA key, made anew at each start.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace OidcIdentityProvider;

public sealed class LocalIdentityProvider : IAsyncDisposable
{
    readonly WebApplication app;
    readonly RsaSecurityKey key = new(RSA.Create(2048)) { KeyId = Guid.NewGuid().ToString("N") };
    readonly ConcurrentDictionary<string, IssuedCode> codes = new();
    readonly Dictionary<string, LocalUser> users;
    readonly Dictionary<string, LocalClient> clients;

    record IssuedCode(LocalClient Client, LocalUser User, string RedirectUri, string? Nonce, string? CodeChallenge, DateTimeOffset Expires);

    LocalIdentityProvider(WebApplication app, IEnumerable<LocalClient> clients, IEnumerable<LocalUser> users)
    {
        this.app = app;
        this.clients = clients.ToDictionary(c => c.ClientId);
        this.users = users.ToDictionary(u => u.Username, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The provider's address, which is also the issuer of its tokens.
    /// </summary>
    public string Issuer { get; private set; } = string.Empty;

    /// <summary>
    /// Starts the provider; a port of 0 in the address takes a free port.
    /// </summary>
    public static async Task<LocalIdentityProvider> StartAsync(string url, IEnumerable<LocalClient> clients, IEnumerable<LocalUser> users)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.ClearProviders();
        var app = builder.Build();
        var provider = new LocalIdentityProvider(app, clients, users);
        app.MapGet("/.well-known/openid-configuration", provider.Discovery);
        app.MapGet("/jwks", provider.Jwks);
        app.MapGet("/authorize", provider.Authorize);
        app.MapPost("/token", provider.Token);
        await app.StartAsync();
        provider.Issuer = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First().TrimEnd('/');
        return provider;
    }

    /// <summary>
    /// An ID token signed with this provider's key, as its endpoints issue them.
    /// </summary>
    public string CreateIdToken(LocalUser user, string audience, string? nonce)
    {
        var claims = new List<Claim>
        {
            new("sub", user.Subject),
            new("preferred_username", user.Username),
            new("email", user.Email),
            new("name", user.Name)
        };
        if (nonce != null)
            claims.Add(new Claim("nonce", nonce));
        claims.AddRange(user.Roles.Select(r => new Claim("roles", r)));

        return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Issuer = Issuer,
            Audience = audience,
            Subject = new ClaimsIdentity(claims),
            IssuedAt = DateTime.UtcNow,
            NotBefore = DateTime.UtcNow,
            Expires = DateTime.UtcNow.AddMinutes(10),
            SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.RsaSha256)
        });
    }

    IResult Discovery() => Results.Json(new Dictionary<string, object>
    {
        ["issuer"] = Issuer,
        ["authorization_endpoint"] = $"{Issuer}/authorize",
        ["token_endpoint"] = $"{Issuer}/token",
        ["jwks_uri"] = $"{Issuer}/jwks",
        ["response_types_supported"] = new[] { "code", "id_token" },
        ["response_modes_supported"] = new[] { "query", "form_post" },
        ["subject_types_supported"] = new[] { "public" },
        ["id_token_signing_alg_values_supported"] = new[] { SecurityAlgorithms.RsaSha256 },
        ["code_challenge_methods_supported"] = new[] { "S256" }
    });

    IResult Jwks()
    {
        var jwk = JsonWebKeyConverter.ConvertFromRSASecurityKey(new RsaSecurityKey(key.Rsa.ExportParameters(false)) { KeyId = key.KeyId });
        return Results.Json(new { keys = new[] { new { kty = jwk.Kty, use = "sig", alg = SecurityAlgorithms.RsaSha256, kid = jwk.Kid, n = jwk.N, e = jwk.E } } });
    }

    /// <summary>
    /// Signs in the user named by "login_hint" and sends the browser back to the client: with a
    /// code (response_type=code) or an ID token (response_type=id_token), in the query or, with
    /// response_mode=form_post, as a form that posts itself.
    /// </summary>
    IResult Authorize(HttpRequest request)
    {
        var q = request.Query;
        string redirectUri = q["redirect_uri"].ToString(), state = q["state"].ToString(), responseType = q["response_type"].ToString();
        if (!clients.TryGetValue(q["client_id"].ToString(), out var client) || !Uri.IsWellFormedUriString(redirectUri, UriKind.Absolute))
            return Results.BadRequest("Unknown client_id or no redirect_uri");

        var formPost = q["response_mode"] == "form_post";
        if (!users.TryGetValue(q["login_hint"].ToString(), out var user))
            return Respond(redirectUri, formPost, ("error", "access_denied"), ("error_description", "No such user"), ("state", state));

        var nonce = q["nonce"].ToString();
        if (responseType == "id_token")
            return Respond(redirectUri, true, ("id_token", CreateIdToken(user, client.ClientId, nonce)), ("state", state));
        if (responseType != "code")
            return Respond(redirectUri, formPost, ("error", "unsupported_response_type"), ("state", state));

        var code = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        codes[code] = new IssuedCode(client, user, redirectUri, string.IsNullOrEmpty(nonce) ? null : nonce, q["code_challenge"].ToString() is { Length: > 0 } c ? c : null, DateTimeOffset.UtcNow.AddMinutes(5));
        return Respond(redirectUri, formPost, ("code", code), ("state", state));
    }

    static IResult Respond(string redirectUri, bool formPost, params (string Name, string Value)[] fields)
    {
        if (!formPost)
            return Results.Redirect(redirectUri + (redirectUri.Contains('?') ? "&" : "?") + string.Join("&", fields.Select(f => $"{f.Name}={Uri.EscapeDataString(f.Value)}")));

        var inputs = string.Concat(fields.Select(f => $"<input type=\"hidden\" name=\"{f.Name}\" value=\"{WebUtility.HtmlEncode(f.Value)}\"/>"));
        return Results.Content($"<html><body onload=\"document.forms[0].submit()\"><form method=\"post\" action=\"{WebUtility.HtmlEncode(redirectUri)}\">{inputs}</form></body></html>", "text/html");
    }

    /// <summary>
    /// Redeems a code once: the client (and its secret, if it has one), the redirect URI and the
    /// PKCE verifier must match what the code was issued for.
    /// </summary>
    async Task<IResult> Token(HttpRequest request)
    {
        var form = await request.ReadFormAsync();
        if (form["grant_type"] != "authorization_code")
            return Results.Json(new { error = "unsupported_grant_type" }, statusCode: 400);
        if (!codes.TryRemove(form["code"].ToString(), out var issued) || issued.Expires < DateTimeOffset.UtcNow)
            return Results.Json(new { error = "invalid_grant", error_description = "Unknown or expired code" }, statusCode: 400);
        if (issued.Client.ClientId != form["client_id"] || (issued.Client.ClientSecret != null && issued.Client.ClientSecret != form["client_secret"]))
            return Results.Json(new { error = "invalid_client" }, statusCode: 401);
        if (issued.RedirectUri != form["redirect_uri"])
            return Results.Json(new { error = "invalid_grant", error_description = "redirect_uri differs" }, statusCode: 400);
        if (issued.CodeChallenge != null && issued.CodeChallenge != Base64UrlEncoder.Encode(SHA256.HashData(System.Text.Encoding.ASCII.GetBytes(form["code_verifier"].ToString()))))
            return Results.Json(new { error = "invalid_grant", error_description = "code_verifier does not match" }, statusCode: 400);

        return Results.Json(new
        {
            access_token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)),
            token_type = "Bearer",
            expires_in = 600,
            id_token = CreateIdToken(issued.User, issued.Client.ClientId, issued.Nonce)
        });
    }

    public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

    public async ValueTask DisposeAsync() => await app.DisposeAsync();
}
