using Octopus.Core.Features.UserPermissions;
using Octopus.Core.Resources;
using Octopus.Server.MessageContracts.Features.Users;

namespace Octopus.Server.Authentication;

/// <summary>
/// System permissions are held by the server's administrators: the users whose ids the
/// "Octopus:Authentication:Administrators" setting lists (comma-separated). No teams are kept here.
/// </summary>
class UserPermissionService : IUserPermissionService
{
    readonly IConfiguration configuration;

    public UserPermissionService(IConfiguration configuration)
    {
        this.configuration = configuration;
    }

    public bool HasSystemPermission(UserId? userId, Permission permission) =>
        userId != null && (configuration["Octopus:Authentication:Administrators"] ?? "")
            .Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
            .Any(id => userId == new UserId(id));
}
