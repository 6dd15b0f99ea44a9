/*
 * A role with separate space-level and system-level permission sets; each Change method replaces a
 * set with a new HashSet of the given permissions, so duplicates collapse.
 */
using System.Collections.Generic;
using Octopus.Core.Resources;
using Octopus.Data.Model;

namespace Octopus.Core.Model.Users;

/// <summary>A named set of permissions that teams are given.</summary>
public class UserRole(string id, string name) : IId, INamed
{
    public string Id { get; private set; } = id;
    public string Name { get; private set; } = name;
    public HashSet<Permission> SpacePermissions { get; private set; } = [];
    public HashSet<Permission> SystemPermissions { get; private set; } = [];

    /// <summary>
    /// Returns the stored set itself, not a copy.
    /// </summary>
    public IEnumerable<Permission> GetSpacePermissions() => SpacePermissions;
    public IEnumerable<Permission> GetSystemPermissions() => SystemPermissions;
    public void ChangeSpacePermissions(IEnumerable<Permission> permissions) => SpacePermissions = [.. permissions];
    public void ChangeSystemPermissions(IEnumerable<Permission> permissions) => SystemPermissions = [.. permissions];
}
