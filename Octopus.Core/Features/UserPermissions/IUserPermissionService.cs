/*
 * Answers whether a user, or no user, holds a system-wide permission.
 */
using Octopus.Core.Resources;
using Octopus.Server.MessageContracts.Features.Users;

namespace Octopus.Core.Features.UserPermissions;

public interface IUserPermissionService
{
    bool HasSystemPermission(UserId? userId, Permission permission);
}
