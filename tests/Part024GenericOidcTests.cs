/*
 * Exercises OpenID Connect sign-in on the shared server against a local identity provider that is
 * started for each test with one client and one user. InitializeAsync points the server's OIDC
 * settings at that provider and enables it. Browser gives a client that does not follow redirects,
 * so Location and Set-Cookie headers stay readable. StartSignIn posts to the start route and
 * returns the authorization URL, and QueryValue pulls its nonce, state and other values for the
 * callbacks. The tests cover the start route, the code round trip, posted tokens from another
 * issuer, incomplete settings, external login detection and the feature toggle.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Autofac;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Octopus.Data.Model;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.Authentication.Extensions;
using Octopus.Server.Extensibility.Authentication.GenericOidc.Configuration;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api;
using OidcIdentityProvider;

namespace Octopus.Tests;

/// <summary>
/// Sign-in through the start's OpenID Connect routes, against the local identity provider.
/// </summary>
[Collection(ServerCollection.Name)]
public class Part024GenericOidcTests(ServerFactory server) : IAsyncLifetime
{
    const string StartPath = "/api/users/authenticate/genericOidc";
    const string CallbackPath = "/api/users/authenticatedToken/GenericOidc";
    static readonly LocalUser Alice = new("alice-id", "alice", "alice@example.com", "Alice", "admins");
    LocalIdentityProvider provider = null!;

    public async Task InitializeAsync()
    {
        // Port 0 lets the system pick a free port, and Issuer gives the real address. The client's
        // secret matches the one Configure stores.
        provider = await LocalIdentityProvider.StartAsync("http://127.0.0.1:0", new[] { new LocalClient("octopus", "s3cret") }, new[] { Alice });
        Configure(provider.Issuer, "octopus", isEnabled: true);
    }

    public async Task DisposeAsync() => await provider.DisposeAsync();

    /// <summary>
    /// Writes issuer, client id, the fixed secret of the local client and the enabled flag into the
    /// server's store. Tests call it again to change a single setting.
    /// </summary>
    void Configure(string? issuer, string? clientId, bool isEnabled)
    {
        var store = server.Services.GetRequiredService<IGenericOidcConfigurationStore>();
        store.SetIssuer(issuer);
        store.SetClientId(clientId);
        store.SetClientSecret(new SensitiveString("s3cret"));
        store.SetIsEnabled(isEnabled);
    }

    HttpClient Browser() => server.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    /// <summary>
    /// Starts a sign-in and gives the provider's authorization address.
    /// </summary>
    static async Task<Uri> StartSignIn(HttpClient browser)
    {
        var response = await browser.PostAsJsonAsync(StartPath, new { RedirectAfterLoginTo = "/app#/projects" });
        response.EnsureSuccessStatusCode();
        var body = await response.Content.ReadFromJsonAsync<JsonElement>();
        return new Uri(body.GetProperty("externalAuthenticationUrl").GetString()!);
    }

    /// <summary>
    /// Splits the raw query on '&amp;', takes the single pair that starts with "name=", and
    /// unescapes the rest. For example, "?client_id=octopus&amp;response_type=code" with
    /// "client_id" gives "octopus". A missing or repeated name throws.
    /// </summary>
    static string QueryValue(Uri uri, string name) =>
        Uri.UnescapeDataString(uri.Query.TrimStart('?').Split('&').Single(p => p.StartsWith(name + "=")).Substring(name.Length + 1));

    /// <summary>
    /// A response counts as signed in when one of its Set-Cookie headers sets
    /// OctopusIdentificationToken.
    /// </summary>
    static bool SignedIn(HttpResponseMessage response) =>
        response.Headers.TryGetValues("Set-Cookie", out var cookies) && cookies.Any(c => c.StartsWith("OctopusIdentificationToken="));

    [Fact]
    public async Task StartAnswersWithTheProvidersAuthorizationAddressOnlyWhileEnabled()
    {
        Configure(provider.Issuer, "octopus", isEnabled: false);
        // While disabled, the start route answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await Browser().PostAsJsonAsync(StartPath, new { })).StatusCode);

        Configure(provider.Issuer, "octopus", isEnabled: true);
        var url = await StartSignIn(Browser());

        // GetLeftPart(UriPartial.Path) drops the query, so only scheme, host and path are compared
        // with the issuer's authorize address.
        Assert.Equal($"{provider.Issuer}/authorize", url.GetLeftPart(UriPartial.Path));
        Assert.Equal("octopus", QueryValue(url, "client_id"));
        Assert.Equal("code", QueryValue(url, "response_type"));
        // The test server's host is localhost, so the redirect address is localhost followed by
        // the callback path.
        Assert.Equal($"http://localhost{CallbackPath}", QueryValue(url, "redirect_uri"));
        // S256 asks for a SHA-256 PKCE code challenge.
        Assert.Equal("S256", QueryValue(url, "code_challenge_method"));
    }

    [Fact]
    public async Task CodeCallbackRedeemsTheCodeWithItsVerifierAndSignsTheUserIn()
    {
        var browser = Browser();
        var url = await StartSignIn(browser);
        // A separate client goes to the provider without following redirects, so the provider's
        // redirect back to the server is captured as a Location header.
        using var toProvider = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        var backToServer = (await toProvider.GetAsync($"{url}&login_hint=alice")).Headers.Location!;

        // The same browser that started the sign-in follows the callback, so any cookies it
        // received at the start are sent again.
        var response = await browser.GetAsync(backToServer.PathAndQuery);

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        // The final redirect goes to the RedirectAfterLoginTo given at the start.
        Assert.Equal("/app#/projects", response.Headers.Location!.OriginalString);
        Assert.True(SignedIn(response));
    }

    [Fact]
    public async Task PostedTokenIsAcceptedFromTheConfiguredIssuerOnly()
    {
        // The second provider has the same client id but a different issuer. Its token carries the
        // real nonce and state, so only the issuer differs.
        await using var otherProvider = await LocalIdentityProvider.StartAsync("http://127.0.0.1:0", new[] { new LocalClient("octopus") }, new[] { Alice });
        var browser = Browser();
        var url = await StartSignIn(browser);
        var nonce = QueryValue(url, "nonce");
        var state = QueryValue(url, "state");

        var refused = await browser.PostAsync(CallbackPath, new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["id_token"] = otherProvider.CreateIdToken(Alice, "octopus", nonce),
            ["state"] = state
        }));
        // A refused token ends in a redirect to the sign-in page with a loginError, and no
        // identity cookie is set.
        Assert.StartsWith("/app#/users/sign-in?loginError=", refused.Headers.Location!.OriginalString);
        Assert.False(SignedIn(refused));

        // A refused answer ends that sign-in: the next one starts afresh.
        url = await StartSignIn(browser);
        // A token from the configured provider, built with the fresh nonce and state.
        var accepted = await browser.PostAsync(CallbackPath, new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["id_token"] = provider.CreateIdToken(Alice, "octopus", QueryValue(url, "nonce")),
            ["state"] = QueryValue(url, "state")
        }));
        Assert.Equal("/app#/projects", accepted.Headers.Location!.OriginalString);
        Assert.True(SignedIn(accepted));
    }

    [Fact]
    public async Task ProviderIsUnusableAndSaysWhyWhileItsSettingsAreIncomplete()
    {
        var log = new RecordingLog();
        // The child scope swaps ISystemLog for the recording log, so the reasons the provider
        // gives are captured.
        using var scope = server.Services.GetRequiredService<ILifetimeScope>().BeginLifetimeScope(b => b.RegisterInstance(log).As<ISystemLog>());
        // The provider is resolved again on each call, so it sees the current settings.
        IAuthenticationProvider Provider() => scope.Resolve<IEnumerable<IAuthenticationProvider>>().Single(p => p.IdentityProviderName == "OpenID Connect");

        Configure(provider.Issuer, null, isEnabled: true);
        Assert.False(Provider().IsEnabled);
        // Exactly one message is logged after the first check.
        Assert.Contains("No OpenID Connect Client ID specified", log.Messages.Single());

        // A missing issuer gives two reasons: none given, and not an absolute URI.
        Configure(" ", null, isEnabled: true);
        Assert.False(Provider().IsEnabled);
        // The reasons come back joined by "; " in a single message.
        Assert.Contains("No OpenID Connect issuer specified; The OpenID Connect issuer must be an absolute URI; No OpenID Connect Client ID specified", log.Messages.Last());

        Configure(provider.Issuer, "octopus", isEnabled: true);
        Assert.True(Provider().IsEnabled);
        // Complete settings log nothing further, so the count stays at 2.
        Assert.Equal(2, log.Messages.Count);
    }

    [Fact]
    public void LoginIsExternallyInitiatedOnlyByTheConfiguredIssuerWhileEnabled()
    {
        ICanHandleLoginParameters Handler() => server.Services.GetRequiredService<IEnumerable<ICanHandleLoginParameters>>().Single(h => h.IdentityProviderName == "OpenID Connect");

        // The issuer is matched without regard to case. A trailing slash does not match, and a
        // query without iss gives false.
        Assert.True(Handler().WasExternalLoginInitiated($"?iss={Uri.EscapeDataString(provider.Issuer.ToUpperInvariant())}&login_hint=alice"));
        Assert.False(Handler().WasExternalLoginInitiated($"?iss={Uri.EscapeDataString(provider.Issuer + "/")}"));
        Assert.False(Handler().WasExternalLoginInitiated("?login_hint=alice"));

        Configure(provider.Issuer, "octopus", isEnabled: false);
        // While disabled, the answer is null rather than false.
        Assert.Null(Handler().WasExternalLoginInitiated($"?iss={Uri.EscapeDataString(provider.Issuer)}"));
    }

    [Fact]
    public void FeatureToggleSwitchesTheRoutesOff()
    {
        const string variable = "OCTOPUS__FeatureToggles__GenericOidcFeatureToggle";
        // Registrations are read again on each call, so setting the variable changes the second
        // read.
        string[] RoutePaths() => server.Services.GetRequiredService<IEnumerable<RegistersEndpoints>>().SelectMany(e => e.Registrations).Select(r => r.Path).ToArray();
        try
        {
            Assert.Contains(CallbackPath, RoutePaths());
            Environment.SetEnvironmentVariable(variable, "false");
            Assert.DoesNotContain(CallbackPath, RoutePaths());
        }
        finally
        {
            // The variable is cleared even when an assertion fails, so other tests on the shared
            // server still get the routes.
            Environment.SetEnvironmentVariable(variable, null);
        }
    }

    class RecordingLog : ISystemLog
    {
        public List<string> Messages { get; } = new();

        /// <summary>
        /// Keeps only the message text and drops the category and the error.
        /// </summary>
        public void Write(LogCategory category, Exception? error, string messageText) => Messages.Add(messageText);
    }
}
