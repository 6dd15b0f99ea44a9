// Stand-in for an outside OpenID Connect identity provider: one of its user accounts.
namespace OidcIdentityProvider;

public record LocalUser(string Subject, string Username, string Email, string Name, params string[] Roles);
