// Stand-in for an outside OpenID Connect identity provider: an application registered with it.
namespace OidcIdentityProvider;

public record LocalClient(string ClientId, string? ClientSecret = null);
