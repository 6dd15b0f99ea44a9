using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.Authentication.Resources;

namespace Octopus.Server.Extensibility.Authentication.HostServices
{
    /// <summary>
    /// Finds the server's user for an identity from a provider, creating one when allowed.
    /// </summary>
    public interface IUserService
    {
        Task<UserCreateResult> GetOrCreateUserAsync(UserResource userResource,
            Identity identity,
            bool allowAutoUserCreation,
            IReadOnlyCollection<string> externalGroupIds,
            CancellationToken cancellationToken);
    }
}
