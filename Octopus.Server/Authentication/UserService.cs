/*
 * GetOrCreateUserAsync does all its work under one lock on the dictionary, so a lookup and the
 * insert that may follow cannot interleave with another sign-in. It returns completed tasks and
 * does not look at the cancellation token. Each successful call leaves the user with one identity
 * per provider and external id, and with exactly the external group ids just given.
 */
using System.Collections.Concurrent;
using Octopus.Server.Extensibility.Authentication.HostServices;
using Octopus.Server.Extensibility.Authentication.OpenIDConnect.Common.Identities;
using Octopus.Server.Extensibility.Authentication.Resources;

namespace Octopus.Server.Authentication;

/// <summary>
/// The server's users, kept in memory. A sign-in finds its user by the provider's external id,
/// else by email address (the identity is then added to that user), else creates one when the
/// provider allows it.
/// </summary>
class UserService : IUserService
{
    readonly ConcurrentDictionary<string, StoredUser> users = new();

    record StoredUser(UserResource User, List<Identity> Identities, HashSet<string> ExternalGroupIds);

    public Task<UserCreateResult> GetOrCreateUserAsync(UserResource userResource, Identity identity, bool allowAutoUserCreation, IReadOnlyCollection<string> externalGroupIds, CancellationToken cancellationToken)
    {
        lock (users)
        {
            // An email match applies only when the sign-in carries an email; users are searched in
            // no set order, so if several share an address, whichever comes first wins.
            var stored = users.Values.FirstOrDefault(u => u.Identities.Any(i => SameExternalId(i, identity)))
                ?? users.Values.FirstOrDefault(u => userResource.EmailAddress != null && string.Equals(u.User.EmailAddress, userResource.EmailAddress, StringComparison.OrdinalIgnoreCase));

            if (stored == null)
            {
                if (!allowAutoUserCreation)
                    return Task.FromResult(UserCreateResult.Failure($"User {userResource.Username} is not known to this server, and {identity.IdentityProviderName} may not create users."));

                // The id comes from the count plus one, e.g. with 2 users stored the new one is
                // Users-3; nothing here removes users.
                var user = new UserResource
                {
                    Id = $"Users-{users.Count + 1}",
                    Username = userResource.Username,
                    DisplayName = userResource.DisplayName,
                    EmailAddress = userResource.EmailAddress,
                    IsActive = true
                };
                stored = new StoredUser(user, new List<Identity>(), new HashSet<string>());
                users[user.Id] = stored;
            }

            if (!stored.User.IsActive)
                return Task.FromResult(UserCreateResult.Failure($"User {stored.User.Username} is not active."));

            // Drops any earlier identity with the same provider and external id, so a repeat
            // sign-in replaces it rather than adding a duplicate.
            stored.Identities.RemoveAll(i => SameExternalId(i, identity));
            stored.Identities.Add(identity);
            stored.ExternalGroupIds.Clear();
            stored.ExternalGroupIds.UnionWith(externalGroupIds);
            return Task.FromResult(UserCreateResult.Success(stored.User));
        }
    }

    /// <summary>
    /// Both identities must carry the external id claim; if either lacks it they never match, and
    /// such a sign-in can only find its user by email.
    /// </summary>
    static bool SameExternalId(Identity a, Identity b) =>
        a.IdentityProviderName == b.IdentityProviderName
        && a.Claims.TryGetValue(IdentityCreator.ExternalIdClaimType, out var x)
        && b.Claims.TryGetValue(IdentityCreator.ExternalIdClaimType, out var y)
        && x == y;
}
